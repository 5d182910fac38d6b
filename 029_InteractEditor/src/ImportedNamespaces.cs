// Namespaces that files of this part import (using) but take no type from, and that no other file declares:
// a using needs its namespace to exist in the build, so each is declared here, empty.

// The project's own namespaces, imported only by this part.
namespace Interact.Core { }
namespace Interact.Helpers { }
namespace Interact.Physic { }
namespace Interact.LicenseManager.Core.Service { }
namespace InteractEditor.Utilities { }
namespace InteractEditor.Utility { }
namespace RalmeTor.Assembly.Authoring { }
namespace RalmeTor.Core.Authoring.Analytic { }
namespace RalmeTor.Core.Authoring.Collision { }
namespace RalmeTor.Core.Authoring.Monitoring { }
namespace RalmeTor.Core.Utils.Extensions { }
namespace RalmeTor.Simulation.Shared.Collision { }
namespace xde.math { }

// Outside libraries' namespaces (XML, point-cloud SDK, WebSocket, URDF) imported by this part and used for nothing.
namespace XmlUnity { }
namespace OCTOPCL_SDK { }
namespace Octopcl { }
namespace WebSocketSharp { }
namespace URDF.Context { }
namespace IO.Files { }
