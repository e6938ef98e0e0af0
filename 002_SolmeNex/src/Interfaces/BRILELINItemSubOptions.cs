/*
 * Lists sub-options, with NONE as zero and thus the default.
 */
namespace SolmeNex.Interfaces
{
    public enum BRILELINItemSubOptions
    {
        NONE, 
        WELRILOR_TRANSLATION,
        EXTRACT_TRANSLATION
    }
}
