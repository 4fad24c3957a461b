/*
 * Declares a class with no members, so it adds no behavior.
 */
using System.Windows.Forms;

namespace LanneZo
{
    class Math_Sorting
    {
    }
}
