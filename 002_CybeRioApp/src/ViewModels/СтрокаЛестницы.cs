using Avalonia;
using Avalonia.Media;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// Одна строка лесенки вмещения: имя, кисть цветом, кисть штриха, сумма, пояснение и
/// «цветом ли она». Сама кисти не создаёт, их даёт `КартинаВмещения`: это запирает
/// новые в её поле и в твёрдые смеси одна раз. З-278.
public sealed record СтрокаЛестницы(
    string Имя, IBrush Кисть, bool Штрих, string Сумма, string Пояснение)
{
    /// Кольцо рисуется на строках, что идут цветом.
    public bool Цветом => !Штрих && Кисть is not null;
}
