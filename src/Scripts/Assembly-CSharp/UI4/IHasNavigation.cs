/*
 * Declares registration with a UINavigation that returns a list of navigation entries.
 */
using System.Collections.Generic;
namespace UI4
{
    public interface IHasNavigation
    {
        List<NavigationData> RegisterNavigation(UINavigation _uvn);
    }
}
