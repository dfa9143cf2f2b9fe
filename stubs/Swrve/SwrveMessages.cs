// Stand-in for the Swrve SDK: in-app message types named by the game's Swrve contracts (types only).
namespace Swrve
{
	public class SwrveMessage
	{
	}

	public class SwrveMessageFormat
	{
	}

	public class SwrveButton
	{
	}
}
