// Stand-in for SciChart's ThemeManager (Abt.Controls.SciChart): the list of theme names
// (ChartViewModel.AllThemes). Compile-only: the stand-in has no themes.
using System.Collections.Generic;

namespace Abt.Controls.SciChart
{
    public static class ThemeManager
    {
        public static IEnumerable<string> AllThemes
        {
            get { return new string[0]; }
        }
    }
}
