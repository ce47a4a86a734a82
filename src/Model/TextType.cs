/*
 * Two text kinds; PlainText is zero and so is the default value.
 */
namespace TorlaDex.Model
{
    public enum DSTextType
    {
        PlainText,
        DSText
    }
}
