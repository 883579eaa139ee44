/*
 * Declares an enumeration whose only two members are Left and Right.
 */
using Avalonia.Controls.Shapes;
using Avalonia;
using PelvizaBaseControls;
using System.Reactive.Linq;

namespace GarlaRel;

public enum TypeVerticalAxis
{
    Left,
    Right,
}
