using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels
{
    /// <summary>
    /// Счёт внутри вида: имя, доля, сумма и знак этой части.
    /// </summary>
    public sealed record СчётВОтчёте(string Название, string Своё, string Сумма, bool Минус, bool БезЦены);

    /// <summary>
    /// Строка вида отчёта: своя и средняя за него, разворачивается в счета.
    /// </summary>
    public sealed partial class СтрокаВида : ObservableObject
    {
        /// <summary>
        /// The toolkit generates an observable Развёрнута property from this field. Rows start
        /// collapsed.
        /// </summary>
        [ObservableProperty]
        private bool _развёрнута;

        public bool Жирная { get; init; }

        public required string Подпись { get; init; }
        public required string Пояснение { get; init; }
        public required string Сумма { get; init; }
        public required bool Минус { get; init; }

        /// <summary>
        /// Счета вида. Пусто — раскрывать нечего.
        /// </summary>
        public IReadOnlyList<СчётВОтчёте> Счета { get; init; } = [];

        public bool ЕстьСчета => Счета.Count > 0;
    }
}
