/// <summary>
/// The results screen's banner panel (its named elements through ModuleContext).
/// </summary>
public class ResultsBannerModule : ModuleContext
{
}
