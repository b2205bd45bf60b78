/// <summary>
/// DecalInfo.type values.
/// </summary>
public static class DecalType
{
    /// <summary>
    /// The values start at 1, so a type of zero matches none of these.
    /// </summary>
    public const int Text = 1;
    public const int SizeChangeableUI = 2;
    public const int TemplateUI = 3;
    public const int ASEffect = 4;
    public const int TextBubbleUI = 5;
    public const int AnimationEffect = 6;
}
