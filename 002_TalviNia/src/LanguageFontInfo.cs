/*
 * Holds twelve UIFont references, two for each group: reference, efigs, russian, japanese, korean
 * and chinese. Clear goes through all twelve and, for each one that is assigned and has a dynamic
 * font, sets that font's characterInfo to null; unassigned or non-dynamic fonts are skipped.
 */
using UnityEngine;

public class LanguageFontInfo : MonoBehaviour
{
    /// <summary>
    /// Any of these fields may be null, because Clear checks each field and its dynamicFont before
    /// touching it.
    /// </summary>
    public UIFont referenceLatoBlack140;
    public UIFont referenceLatoBold64;

    public UIFont efigs140;
    public UIFont efigs64;

    public UIFont russian140;
    public UIFont russian64;

    public UIFont japanese140;
    public UIFont japanese64;

    public UIFont korean140;
    public UIFont korean64;

    public UIFont chinese140;
    public UIFont chinese64;

    /// <summary>
    /// Nulls the cached glyph data on each assigned dynamic font.
    /// </summary>
    public void Clear()
    {
        // Every block repeats the same two checks for one field. A new font field needs a matching
        // block here, or Clear will never reach it.
        if (referenceLatoBlack140 != null && referenceLatoBlack140.dynamicFont != null)
        {
            referenceLatoBlack140.dynamicFont.characterInfo = null;
        }

        if (referenceLatoBold64 != null && referenceLatoBold64.dynamicFont != null)
        {
            referenceLatoBold64.dynamicFont.characterInfo = null;
        }

        if (efigs140 != null && efigs140.dynamicFont != null)
        {
            efigs140.dynamicFont.characterInfo = null;
        }

        if (efigs64 != null && efigs64.dynamicFont != null)
        {
            efigs64.dynamicFont.characterInfo = null;
        }

        if (russian140 != null && russian140.dynamicFont != null)
        {
            russian140.dynamicFont.characterInfo = null;
        }

        if (russian64 != null && russian64.dynamicFont != null)
        {
            russian64.dynamicFont.characterInfo = null;
        }

        if (japanese140 != null && japanese140.dynamicFont != null)
        {
            japanese140.dynamicFont.characterInfo = null;
        }

        if (japanese64 != null && japanese64.dynamicFont != null)
        {
            japanese64.dynamicFont.characterInfo = null;
        }

        if (korean140 != null && korean140.dynamicFont != null)
        {
            korean140.dynamicFont.characterInfo = null;
        }

        if (korean64 != null && korean64.dynamicFont != null)
        {
            korean64.dynamicFont.characterInfo = null;
        }

        if (chinese140 != null && chinese140.dynamicFont != null)
        {
            chinese140.dynamicFont.characterInfo = null;
        }

        if (chinese64 != null && chinese64.dynamicFont != null)
        {
            chinese64.dynamicFont.characterInfo = null;
        }
    }
}
