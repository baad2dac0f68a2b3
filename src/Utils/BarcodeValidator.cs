namespace App.Utils;

public static class BarcodeValidator
{
    /// <summary>
    /// True only for a non-empty string of the ASCII digits 0-9.
    /// </summary>
    public static bool IsAllDigits(string value)
    {
        return value.Length > 0 && value.All(char.IsAsciiDigit);
    }
}
