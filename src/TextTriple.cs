/// <summary>
/// Holds three strings set together by the constructor, each replaceable through its own setter
/// without checks, so any may be null; with no Equals or ToString of its own, instances compare by
/// reference.
/// </summary>
public sealed class TextTriple
{
    private string firstValue;
    private string secondValue;
    private string thirdValue;

    public TextTriple(string first, string second, string third)
    {
        firstValue = first;
        secondValue = second;
        thirdValue = third;
    }

    public string GetFirstValue()
    {
        return firstValue;
    }

    public void SetFirstValue(string value)
    {
        firstValue = value;
    }

    public string GetSecondValue()
    {
        return secondValue;
    }

    public void SetSecondValue(string value)
    {
        secondValue = value;
    }

    public string GetThirdValue()
    {
        return thirdValue;
    }

    public void SetThirdValue(string value)
    {
        thirdValue = value;
    }
}
