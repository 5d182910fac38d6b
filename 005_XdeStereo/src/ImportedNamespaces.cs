// Namespaces that StereoMenu imports (using) but takes no type from, and that no other file declares:
// a using needs its namespace to exist in the build, so each is declared here, empty.
namespace Zmq { }
namespace XdeZmq { }
