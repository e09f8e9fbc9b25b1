using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class ПанельПроекта : UserControl
{
}
