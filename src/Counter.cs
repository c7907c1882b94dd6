/// <summary>
/// Holds an integer that starts at 200 and can be replaced; ToString appends it to text fetched
/// from ResourceStrings.
/// </summary>
internal sealed class Counter
{
    private int value = 200;

    public Counter()
    {
    }

    public int GetValue()
    {
        return value;
    }

    public void SetValue(int newValue)
    {
        value = newValue;
    }

    public override string ToString()
    {
        return ResourceStrings.GetString(884589708) + GetValue().ToString();
    }
}
