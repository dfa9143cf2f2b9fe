// Stand-in for the Google Play Games plug-in: its namespaces GPGS and GPGSManager (the game only imports them).
namespace GPGS
{
	internal class Placeholder
	{
	}
}

namespace GPGSManager
{
	internal class Placeholder
	{
	}
}
