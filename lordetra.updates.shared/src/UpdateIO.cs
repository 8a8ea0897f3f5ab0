/*
 * Declares two empty UpdateIO base classes with the same name in separate namespaces.
 */
namespace lordetra.updates.shared
{
    public class UpdateIO
    {}
}

namespace lordetra.updates.shared.updates
{
    public class UpdateIO
    {}
}
