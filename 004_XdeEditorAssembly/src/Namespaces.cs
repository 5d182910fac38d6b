// Namespaces that files of this part import (using) but take nothing from; a namespace exists
// only through a type, so each holds one internal marker.
namespace RalmeTor.Command { internal static class Namespace { } }
