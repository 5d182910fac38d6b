// The namespace RalmeTor.Unity, which manipulators import; the types they use from it now live in
// RalmeTor.Core and xde.unity.math, so it holds none.
namespace RalmeTor.Unity
{
}
