/*
 * Keeps its own list copied from the given tokens at construction; a null input leaves Tokens
 * null.
 */
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager.Core
{
    internal class Requirement
    {
        private readonly List<Token> m_tokens;

        public IEnumerable<Token> Tokens => m_tokens;

        public Requirement(IEnumerable<Token> p_tokens)
        {
            this.m_tokens = p_tokens?.ToList();
        }
    }
}
