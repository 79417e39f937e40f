/*
 * Extracts the media file references from a SMIL document by collecting the src attributes under
 * its body element. Malformed XML and a missing root or body both yield null instead of an
 * exception.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LogLib;

namespace BelbeVo.Components.Util
{
    public static class SmilParser
    {
        private const string Tag = "SmilParser";

        public static string[] GetSmilFiles(string smilData)
        {
            try
            {
                var smilDocument = XDocument.Parse(smilData);
                var bodyElement = smilDocument.Root?.Element("body");
                if (bodyElement == null)
                    return null;

                // Attribute names are matched by local name and case-insensitively, so both "SRC"
                // and a namespaced src count. Each element contributes only its first such
                // attribute, in document order.
                return bodyElement.Descendants()
                    .Where(x => x.Attributes().Any(xx => xx.Name.LocalName.ToLower().Equals("src")))
                    .Select(x => x.Attributes().First(xx => xx.Name.LocalName.ToLower().Equals("src")).Value).ToArray();
            }
            catch (Exception e)
            {
                Log.W(Tag, "Smil parsing error: " + e.Message);
                return null;
            }
        }
    }
}
