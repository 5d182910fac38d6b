// Namespaces the haptic adapters import (using) but take nothing from; a namespace declaration makes them exist.
namespace xde.unity.core { }
namespace RalmeTor.Utils { }
namespace RalmeTor.Core.Exceptions { }
