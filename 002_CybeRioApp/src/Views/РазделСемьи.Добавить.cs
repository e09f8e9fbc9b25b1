/*
 * Opens the dialog that creates a new cash desk or edits one. The current face and the desk count
 * are read in a context that is disposed before the form opens. The confirm callback writes
 * through ЗавестиКассу or ПравитьКассу, and then the desk data and the model are reread.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделСемьи
{
    /// <summary>Завести кассу или сменить: <paramref name="своя"/> — кого, или null для новой.</summary>
    public async System.Threading.Tasks.Task Добавить(КассаКласса? своя)
    {
        var касса = Касса;
        // Without a loaded Касса there is nothing to write into, so the method ends silently.
        if (касса is null) return;
        (string? подпись, string? ссылка, byte[]? фото) = (null, null, null);
        int count;
        using (var ctx = касса.СоздатьКонтекст())
        {
            if (своя is not null) (подпись, ссылка, фото) = new СлужбаКассы(ctx).Лицо(своя.Ид);
            count = ctx.КассыКлассов.Count();   // кружок новой нечем выбирать: следующий цвет по кругу
        }
        var форма = new Форма();
        var имя = форма.Текст("Как назвать", своя?.Название, "3 «Б», Отдел продаж, Футбол");
        // When подпись is null, the fourth argument is palette entry (count + 5) % Цвета.Count:
        // for example, with 3 desks and 8 colours this is entry 0.
        var значок = форма.Своё("Кружок", new РедакторЗначка(имя, CybeRio.Data.СлужбаКассы.ЗначокКассы, ссылка, подпись ?? CybeRio.Data.СлужбаСемьи.Цвета[(count + 5) % CybeRio.Data.СлужбаСемьи.Цвета.Count], true, фото, () => TopLevel.GetTopLevel(this)));
        if (своя is null) форма.Пояснение("Программа заведёт кассе свой счёт «Касса …» вне итогов: общие деньги не смешаются с вашими — в капитал, ваши доходы и расходы они не попадут. Сборы — проектами в папке «Касса …».");
        Guid? записана = null;
        if (await форма.Показать(своя is null ? "Новая касса" : "Касса", своя is null ? "Завести" : "Записать", () =>
        {
            // If the icon editor is not ready, its message is returned. Otherwise the desk is
            // written, null is returned, and записана keeps the id that the reread is given.
            if (!значок.Готово(out var цвет, out var фотоКассы, out var текст2)) return текст2;
            записана = своя is null
                ? касса.ЗавестиКассу(имя.Получить(), цвет, фотоКассы)
                : касса.ПравитьКассу(своя, имя.Получить(), цвет, фотоКассы); return null;
        })) { касса.Перечитать(записана: записана); Модель?.Перечитать(); }
    }
}
