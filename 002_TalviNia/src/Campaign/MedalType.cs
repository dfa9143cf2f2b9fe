/// <summary>
/// A node's medals in mission order; MC_PETE is the perfect-run (Ullr) medal.
/// </summary>
public enum MedalType
{
	BRONZE,
	SILVER,
	GOLD,
	MC_PETE
}
