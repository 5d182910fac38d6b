// Namespace the human adapters import (using) but take nothing from; a namespace declaration makes it exist.
namespace RalmeTor.Math { }
