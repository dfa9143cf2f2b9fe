// Namespaces the race files import (LevelManagerCallbacks.cs: Game, FRSDataTypes; LevelManager.cs: GARLETOR);
// nothing in them is used.
namespace Game
{
}

namespace FRSDataTypes
{
}

namespace GARLETOR
{
}
