// Namespaces the game's files import with `using` while using no type from them.
namespace RulesData
{
}

namespace cn.com.rhino.isometric
{
}
