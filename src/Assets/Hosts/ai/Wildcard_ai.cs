/*
 * Regex built from a wildcard pattern, which WildcardToRegex converts before the base Regex
 * constructor parses it.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
  public class Wildcard: Regex {
    public Wildcard(string pattern): base(pattern.WildcardToRegex()) {}
    public Wildcard(string pattern, RegexOptions options) : base(pattern.WildcardToRegex(), options) {}
  }
}
