using System.Windows;

namespace ACDMiniClient
{
    /// <summary>
    /// The beam window that VirtualScreen puts at the edge of the active screen.
    /// </summary>
    class Beam : Window
    {
    }
}
