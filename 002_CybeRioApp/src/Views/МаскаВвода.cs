using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using TextBox = Avalonia.Controls.TextBox;

namespace CybeRio.App.Views;

// Маска ввода: присоединённое свойство Маска (например «0000.00.00») на TextBox. Каждый «0» маски —
// место цифры, прочие знаки — разделители полей. Цифры ложатся в поля, разделители ставятся
// и перескакиваются сами, прочие знаки не печатаются.
public static class МаскаВвода
{
    public static readonly AttachedProperty<string?> МаскаProperty =
        AvaloniaProperty.RegisterAttached<TextBox, string?>("Маска", typeof(МаскаВвода));

    private static readonly AttachedProperty<bool> ПодписанProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("Подписан", typeof(МаскаВвода), false);

    // На Android маска по нажатиям выключена: там цифры раскладываются по маске при изменении текста.
    public static bool Выключена { get; set; } = OperatingSystem.IsAndroid();

    static МаскаВвода()
    {
        МаскаProperty.Changed.AddClassHandler<TextBox>((поле, _) =>
        {
            // Keeps the handlers from being added again each time the mask changes on the same
            // box.
            if (поле.GetValue(ПодписанProperty)) return;
            поле.SetValue(ПодписанProperty, true);
            // Tunnel routing lets Набор see the character before the TextBox inserts it, and
            // Handled stops that insertion.
            поле.AddHandler(InputElement.TextInputEvent, Набор, RoutingStrategies.Tunnel);
            // Когда маска выключена, готовая строка цифр раскладывается по маске при изменении текста.
            поле.PropertyChanged += delegate(object? _, AvaloniaPropertyChangedEventArgs е)
            {
                if (Выключена && е.Property == TextBox.TextProperty) ДатаИзЦифр(поле);
            };
        });
    }

    public static string? GetМаска(TextBox кто) => кто.GetValue(МаскаProperty);

    public static void SetМаска(TextBox кто, string? значение) => кто.SetValue(МаскаProperty, значение);

    // Строка одних цифр длиной в маску раскладывается по ней с разделителями: «20241010» → «2024.10.10».
    private static void ДатаИзЦифр(TextBox поле)
    {
        var маска = GetМаска(поле);
        if (маска is null || !маска.Contains('.')) return;
        var текст = поле.Text ?? string.Empty;
        int цифр = маска.Count(char.IsDigit);
        // Only text made of exactly as many digits as the mask holds is spread out. The dotted
        // result fails this test, so setting Text below does not loop.
        if (текст.Length != цифр || !текст.All(char.IsDigit)) return;
        var результат = new System.Text.StringBuilder(маска.Length);
        int и = 0;
        foreach (var знак in маска) результат.Append(char.IsDigit(знак) ? текст[и++] : знак);
        поле.Text = результат.ToString();
        поле.CaretIndex = поле.Text.Length;
    }

    private static void Набор(object? отправитель, TextInputEventArgs событие)
    {
        if (Выключена) return;
        if (отправитель is not TextBox поле || GetМаска(поле) is not { Length: > 0 } маска
            || событие.Text is not { Length: 1 }) return;
        bool естьВыделение = поле.SelectionStart != поле.SelectionEnd;
        if (Применить(поле.Text ?? string.Empty, поле.CaretIndex, естьВыделение,
                      событие.Text[0], маска) is not (var текст, var курсор)) return;
        поле.Text = текст;
        поле.CaretIndex = курсор;
        поле.ClearSelection();
        событие.Handled = true;
    }

    // Ввод знака по маске → (новый текст, новый курсор); null — знак вводится обычным порядком
    // (в том числе при выделении).
    public static (string Текст, int Курсор)? Применить(string текст, int курсор, bool естьВыделение,
                                                         char знак, string маска)
    {
        // With a selection, every character is typed normally, digits or not.
        if (естьВыделение) return null;
        курсор = Math.Clamp(курсор, 0, текст.Length);
        var поля = Поля(маска);
        var куски = Куски(текст);
        // Каждый кусок текста занимает поле со своим номером. Если кусков меньше, чем полей, а последний
        // кусок ровно по ширине последнего поля и шире своего, он относится к последнему полю.
        var номера = new int[куски.Count];
        for (int и = 0; и < куски.Count; и++) номера[и] = и;
        // Lets a piece that already fills the last field stand for it. With mask "00.00.0000", the
        // "2024" in "12.2024" belongs to the year and the month counts as skipped.
        if (куски.Count < поля.Count && куски[^1].Длина > 0
            && куски[^1].Длина == поля[^1].Ширина && куски[^1].Длина > поля[куски.Count - 1].Ширина)
            номера[^1] = поля.Count - 1;
        // Кусок под курсором и место курсора в нём.
        int кусок = 0;
        int рядом = курсор;
        while (кусок < куски.Count - 1 && рядом > куски[кусок].Длина)
        {
            рядом -= куски[кусок].Длина + куски[кусок].Текст.Length;
            кусок++;
        }
        // Negative means the caret sits inside the separator that ends the previous piece.
        if (рядом < 0)
        {
            // Курсор внутри разделителя: цифра вставляется на месте, прочий знак относится к началу куска.
            if (char.IsDigit(знак)) return (текст[..курсор] + знак + текст[курсор..], курсор + 1);
            рядом = 0;
        }
        int сегмент = номера[кусок];
        if (сегмент >= поля.Count) return (текст, курсор);
        var (старт, длина, разделитель) = куски[кусок];
        int ширина = поля[сегмент].Ширина;
        bool последний = сегмент == поля.Count - 1;
        if (char.IsDigit(знак))
        {
            // Курсор в начале куска, перед которым пропущено поле: цифра открывает это поле
            // вместе с его разделителем.
            int прежний = кусок == 0 ? -1 : номера[кусок - 1];
            // Typing 5 at the start of "2024" in "12.2024" gives "12.5.2024" with the caret after
            // the 5.
            if (рядом == 0 && длина > 0 && сегмент > прежний + 1)
            {
                int между = прежний + 1;
                var выход = знак + поля[между].Текст;
                if (кусок > 0 && куски[кусок - 1].Текст.Length > поля[прежний].Текст.Length)
                {
                    // Лишние знаки после предыдущего куска заменяются разделителем его поля.
                    var левый = куски[кусок - 1];
                    string новый = текст[..(левый.Позиция + левый.Длина)] + поля[прежний].Текст;
                    return (новый + выход + текст[старт..], новый.Length + 1);
                }
                return (текст[..старт] + выход + текст[старт..], старт + 1);
            }
            if (рядом < длина)
            {
                if (длина < ширина) return null;
                // In "2024.10.10" with the caret at 3, typing 5 gives "2025.10.10" and the caret
                // moves to 5.
                int позиция = старт + рядом;
                var новый = текст[..позиция] + знак + текст[(позиция + 1)..];
                int стоявшая = позиция + 1; // в заполненном поле цифра заменяет ту, что под курсором
                if (рядом + 1 == ширина && !последний) стоявшая = ЗаРазделителем(новый, стоявшая); // поле кончилось — курсор за разделитель
                return (новый, стоявшая);
            }
            if (длина < ширина)
            {
                if (длина + 1 < ширина | последний) return null; // поле этой цифрой не заполнится
                int позиция2 = старт + рядом;
                var новый2 = текст[..позиция2] + знак + текст[позиция2..];
                if (разделитель.Length > 0) return (новый2, ЗаРазделителем(новый2, позиция2 + 1));
                // Последняя цифра поля: за ней сразу ставится разделитель поля.
                var разд = поля[сегмент].Текст;
                // "2024.1" with the caret at the end and 0 typed becomes "2024.10." with the caret
                // at 8.
                return (новый2[..(позиция2 + 1)] + разд + новый2[(позиция2 + 1)..], позиция2 + 1 + разд.Length);
            }
            if (последний) return (текст, курсор);
            // Поле заполнено: цифра переходит в следующее поле, сразу за разделитель.
            int конец = старт + длина;
            string разделительПоля = поля[сегмент].Текст;
            string хвост = текст[(конец + разделитель.Length)..];
            // A full next field loses its first digit, so the typed digit takes its place and the
            // width holds: "2024.10.10", caret 4, typing 5 gives "2024.50.10". If the next piece
            // belongs to a later field, that field's separator goes in front.
            if (кусок + 1 < куски.Count && номера[кусок + 1] == сегмент + 1
                && куски[кусок + 1].Длина >= поля[сегмент + 1].Ширина && хвост.Length > 0)
                хвост = хвост[1..];
            else if (кусок + 1 < куски.Count && номера[кусок + 1] > сегмент + 1)
                хвост = поля[сегмент + 1].Текст + хвост;
            return (текст[..конец] + разделительПоля + знак + хвост, конец + разделительПоля.Length + 1);
        }
        // Any non-digit here, not only the mask's separator, moves on to the next field. "12" plus
        // "/" gives "12." in a date mask.
        if (рядом >= длина && !последний)
        {
            // Знак в конце поля: курсор перескакивает разделитель, а если его нет — разделитель поля вставляется.
            int конец = старт + длина;
            if (разделитель.Length > 0) return (текст, конец + разделитель.Length);
            if (длина == 0) return (текст, курсор);
            return (текст[..конец] + поля[сегмент].Текст + текст[конец..], конец + поля[сегмент].Текст.Length);
        }
        return (текст, курсор); // прочие знаки не печатаются
    }

    // Позиция первой цифры, начиная с откуда.
    private static int ЗаРазделителем(string текст, int откуда)
    {
        while (откуда < текст.Length && !char.IsDigit(текст[откуда])) откуда++;
        return откуда;
    }

    // Кусок цифр под курсором: начало и длина.
    public static (int Старт, int Длина) КусокПод(string текст, int курсор)
    {
        var куски = Куски(текст);
        курсор = Math.Clamp(курсор, 0, текст.Length);
        foreach (var (старт, длина, _) in куски)
            if (курсор <= старт + длина) return (старт, длина);
        // A caret inside the trailing separator of the last piece falls back to that piece.
        var (с, д, _) = куски[^1];
        return (с, д);
    }

    // Поля маски: ширина каждого (число «0») и разделитель после него.
    private static List<(int Ширина, string Текст)> Поля(string маска)
    {
        var поля = new List<(int, string)>();
        int ширина = 0;
        string текст = string.Empty;
        foreach (var знак in маска)
        {
            // A separator ends only when the next "0" comes. "0000.00.00" gives (4,"."), (2,"."),
            // (2,""), and a leading separator gives a first field of width 0.
            if (знак == '0') { if (текст.Length > 0) { поля.Add((ширина, текст)); ширина = 0; текст = string.Empty; } ширина++; }
            else текст += знак;
        }
        поля.Add((ширина, текст));
        return поля;
    }

    // Куски текста подряд: начало, число цифр и знаки-разделители после них. Последний кусок есть
    // всегда, хотя бы пустой.
    private static List<(int Позиция, int Длина, string Текст)> Куски(string текст)
    {
        var куски = new List<(int, int, string)>();
        int начало = 0;
        while (true)
        {
            int цифры = начало;
            while (цифры < текст.Length && char.IsDigit(текст[цифры])) цифры++;
            int конец = цифры;
            while (конец < текст.Length && !char.IsDigit(текст[конец])) конец++;
            // "2024.1" gives (0,4,".") and (5,1,""); empty text gives the single piece (0,0,"").
            куски.Add((начало, цифры - начало, текст[цифры..конец]));
            if (конец >= текст.Length) break;
            начало = конец;
        }
        return куски;
    }
}
