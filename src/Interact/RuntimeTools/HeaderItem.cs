/*
 * Internal value struct holding three integers: an id, an author and a type.
 */
using xde_types;
using xde_types.raw;

namespace Interact.RuntimeTools
{
    internal struct HeaderItem
    {
        public int m_id;
        public int m_author;
        public int m_type;
    }
}
