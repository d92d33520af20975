/// <summary>
/// One entry of StaticData/Tooltips: the text and icon a tooltip shows.
/// </summary>
public class TooltipData
{
    public string id;
    public string title;
    public string desc;
    public string iconID;
}
