using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core;
namespace CybeRio.App.ViewModels;
/// <summary>Вид единицы в списке.</summary>
public sealed record ПунктВидаЕдиницы(ВидЕдиницы Значение, string Название);
/// <summary>Пункт каталога: счёт или категория.</summary>
public sealed record ПунктКаталога(string Код, string Название, string Символ, bool Заведена)
{
    /// <summary>Подпись для списка: «Название · Код».</summary>
    public string Подпись => $"{Название} · {Код}";
}
