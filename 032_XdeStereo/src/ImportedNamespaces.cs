// Namespaces that files of this part import (using) but take no type from, and that no other file declares:
// a using needs its namespace to exist in the build, so each is declared here, empty.

// The old XDE client/server SDK's namespaces, imported by the ZMQ server files and used for nothing.
namespace xde.sys { }
namespace xde.server { }
namespace xde.server.mgmt { }
namespace xde.client.mgmt { }
namespace xde.client.asset { }
namespace xde.client.tools { }
namespace xde.client.files { }
namespace xde.client.simulation { }
namespace xde.client.io { }
namespace xde.client.elements { }
