// Namespaces the race files import (LevelManagerCallbacks.cs: Game, FRSDataTypes; LevelManager.cs: GARLETOR);
// nothing in them is used.
namespace Game
{
	internal static class GameNamespace
	{
	}
}

namespace FRSDataTypes
{
	internal static class FRSDataTypesNamespace
	{
	}
}

namespace GARLETOR
{
	internal static class GARLETORNamespace
	{
	}
}
