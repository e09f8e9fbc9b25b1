using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using System.Linq;

namespace CybeRio.App.Views;

// A ContentDialog is centred in its window and can't be moved. This lets its card be dragged by the title bar;
// a double click on that bar puts the card back in the centre.
public static class ПеретаскиваниеКарточки
{
    // Сколько карточки остаётся в окне, как её ни тащи
    private const double Запас = 90;

    public static void Подключить(FAContentDialog окно)
    {
        окно.Opened += (_, _) =>
        {
            // The card is found by its template part name; if the name is absent the dialog stays
            // fixed.
            if (окно.GetVisualDescendants().OfType<Control>()
                .FirstOrDefault(к => к.Name == "BackgroundElement") is not { } рамка)
            {
                return;
            }

            // Лишь двигаем – размер и высота остаются на усмотрение вёрстки
            var сдвиг = new TranslateTransform();
            // A render transform moves only what is drawn, so the layout keeps centring the card
            // and the offset is added on top.
            рамка.RenderTransform = сдвиг;
            Point? начало = null;
            double сдвигX = 0, сдвигY = 0;

            // Тащить – только за заголовок: содержимое ниже – не ручка, оно может скроллиться
            var заголовок = окно.GetVisualDescendants().OfType<Control>()
                .FirstOrDefault(к => к.Name == "Title");

            bool ЗаТитульным(Point где)
            {
                var конец = заголовок is { Bounds.Height: > 0 } ? заголовок.TranslatePoint(new Point(0, заголовок.Bounds.Height), рамка) : null;

                // The handle runs from the card top to the bottom of the title, at least 24
                // pixels; with no measurable title it is 60.
                return где.Y >= 0 && где.Y < Math.Max(24, конец?.Y ?? 60);
            }

            рамка.AddHandler(InputElement.PointerPressedEvent, (_, е) =>
            {
                var где = е.GetCurrentPoint(рамка);
                if (!где.Properties.IsLeftButtonPressed || !ЗаТитульным(где.Position))
                {
                    return;
                }

                // A double click sets the offset back to zero, which is the centred place.
                if (е.ClickCount >= 2)
                {
                    сдвиг.X = сдвиг.Y = 0;
                    е.Handled = true;
                    return;
                }

                начало = е.GetPosition(окно);
                сдвигX = сдвиг.X;
                сдвигY = сдвиг.Y;
                // Capture keeps move events coming to the card when the pointer runs ahead of it
                // during a fast drag.
                е.Pointer.Capture(рамка);
                е.Handled = true;
            }, RoutingStrategies.Tunnel);

            var крестик = new Cursor(StandardCursorType.SizeAll);
            рамка.AddHandler(InputElement.PointerMovedEvent, (_, е) =>
            {
                if (начало is not { } узел)
                {
                    рамка.Cursor = ЗаТитульным(е.GetPosition(рамка)) ? крестик : null;
                    return;
                }

                var тут = е.GetPosition(окно);
                // The offset grows by how far the pointer has moved since the press, measured in
                // window coordinates so the moving card doesn't shift the reference.
                var x = сдвигX + тут.X - узел.X;
                var y = сдвигY + тут.Y - узел.Y;

                // Сдвиг считается от исходного места карточки: вверх она не уходит за край окна,
                // с прочих сторон в окне остаётся хотя бы Запас
                var карточка = рамка.Bounds;
                var окошко = окно.Bounds;
                if (карточка.Width > 0 && окошко.Width > 0)
                {
                    // Example: a card spanning 100 to 500 in a 1000-wide window may shift between
                    // -410 and 400, leaving 90 pixels visible.
                    x = Math.Clamp(x, Запас - карточка.Right, окошко.Width - Запас - карточка.Left);
                    y = Math.Clamp(y, -карточка.Top, окошко.Height - Запас - карточка.Top);
                }

                сдвиг.X = x;
                сдвиг.Y = y;
            }, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            рамка.AddHandler(InputElement.PointerReleasedEvent, (_, е) =>
            {
                if (начало is null)
                {
                    return;
                }
                начало = null;
                е.Pointer.Capture(null);
            }, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // The capture can lapse without a release, and then the next movement drags along with no button held
            рамка.AddHandler(InputElement.PointerCaptureLostEvent, (_, _) => начало = null, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        };
    }
}
