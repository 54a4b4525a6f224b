/*
 * Enumerations naming three character sets and three content types, with no string mapping here.
 */
using KSIntegracaoBridgeLib.Util;

namespace MELREREN {
    public enum Charset {
        ISO_8859_1, ISO_8859_8, UTF_8
    }

    public enum ContentType {
        TextXml, Json, SoapXml
    }
}
