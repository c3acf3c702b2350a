/*
 * Turns command-line tokens into a lookup from parameter name to value. A token starting with "-",
 * "--" or "/" names a parameter, and its value comes either after ":" or "=" in the same token or
 * as the next token. The first value seen for a name wins, and a name given without a value maps
 * to an empty string.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace ServicePointerUpgradeUtility
{
    public class Arguments
    {
        /// <summary>
        /// StringDictionary keys are case-insensitive, so "/G" and "/g" name the same parameter.
        /// </summary>
        StringDictionary Parameters;

        public Arguments(string[] Args)
        {
            Parameters = new StringDictionary();

            // Matches a leading "-", "--" or "/", or any ":" or "=". Splitting a named token
            // therefore yields an empty first part, then the name, then the value.
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Strips one optional quote from each end of a value. The lazy group keeps a closing
            // quote out of the capture, so "'a b'" becomes "a b".
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Holds a name that still waits for its value in the next token, or null when no name
            // is waiting.
            string Parameter = null;
            string[] Parts;

            foreach (string Txt in Args)
            {
                // The limit of 3 keeps any later ":" or "=" inside the value, so "/g:C:\map.xml"
                // keeps "C:\map.xml" whole. A token without a leading "-" or "/" is a value and is
                // not split, so "C:\map.xml" in "/g C:\map.xml" stays whole too.
                Parts = Txt.StartsWith("-") || Txt.StartsWith("/") ? Spliter.Split(Txt, 3) : new string[] { Txt };

                switch (Parts.Length)
                {
                    // A plain value goes to the waiting name. It is dropped when no name is
                    // waiting, as "x" is in "x /g".
                    case 1:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;
                    // A bare name such as "/g" gives any name still waiting an empty value before
                    // it takes that name's place.
                    case 2:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, string.Empty);
                        }
                        Parameter = Parts[1];
                        break;
                    // Name and value come in one token, so "/l:run.log" gives Parts {"", "l",
                    // "run.log"} and nothing is left waiting.
                    case 3:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, string.Empty);
                        }
                        Parameter = Parts[1];
                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }
                        Parameter = null;
                        break;
                }
            }
            // A name at the end of the arguments is still recorded, with an empty value.
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                    Parameters.Add(Parameter, string.Empty);
            }
        }

        /// <summary>
        /// Returns null for a name never seen and an empty string for a name given without a value,
        /// so callers can tell the two apart.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return (Parameters[Param]);
            }
        }
    }
}
