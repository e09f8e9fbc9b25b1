using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>Два поля дат одного отрезка: «с» не бывает позже «по» — сдвигается второе поле.</summary>
public static class СвязкаДат
{
    public static void Связать(CalendarDatePicker с, CalendarDatePicker по)
    {
        с.SelectedDateChanged += (_, _) => { if (с.SelectedDate > по.SelectedDate) по.SelectedDate = с.SelectedDate; };
        по.SelectedDateChanged += (_, _) => { if (по.SelectedDate < с.SelectedDate) с.SelectedDate = по.SelectedDate; };
    }
}
