/*
 * A display row for a report on income and expense categories. It holds the formatted texts, the
 * matching numbers and the level in the hierarchy. Almost everything is set once through init
 * properties. The only mutable state is the expanded flag, which sends change notifications. The
 * indent, key, difference, missing-key flag and hint are all computed from the other values.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels
{
    /// <summary>
    /// Строка отчёта по статьям приходов и расходов: название по иерархии,
    /// собственная сумма и сумма с детьми.
    /// </summary>
    public sealed partial class СтрокаСтатьиОтчёта : ObservableObject
    {
        /// <summary>
        /// Rows start expanded. The generated property raises change notifications, which the
        /// init-only members cannot do.
        /// </summary>
        [ObservableProperty]
        private bool _развёрнута = true;

        /// <summary>План пояснением. Пусто — когда плана нет.</summary>
        public string План { get; init; } = string.Empty;

        /// <summary>
        /// The key keeps a slice row and a category row with the same Ид apart, and the same holds
        /// for СамаСтатья rows.
        /// </summary>
        internal (bool, Guid, bool) Ключ => (ЭтоРазрез, Ид, СамаСтатья);

        public bool СамаСтатья { get; init; }

        public required Guid Ид { get; init; }
        public required Guid? РодительИд { get; init; }

        public required string Название { get; init; }
        public required int Уровень { get; init; }

        public required string Сумма { get; init; }
        public required string ТогдаЖе { get; init; }
        public required string Разница { get; init; }
        public required bool РазницаМинус { get; init; }
        public required bool РазницаПлюс { get; init; }
        public required bool ЕстьДети { get; init; }
        public required string Записей { get; init; }

        public bool ПланПревышен { get; init; }

        public long СуммаЧисло { get; init; }
        public long ТогдаЖеЧисло { get; init; }
        /// <summary>
        /// The difference is recomputed on every read, for example 1500 − 1200 = 300.
        /// </summary>
        public long РазницаЧисло => СуммаЧисло - ТогдаЖеЧисло;

        /// <summary>Сумма в базовой валюте, числом.</summary>
        public long СуммаВБазовой { get; init; }

        /// <summary>Сколько записей за этими суммами.</summary>
        public int ЗаписейЧисло { get; init; }

        public bool ЭтоРазрез { get; init; }
        public Guid? КлючРазреза { get; init; }

        /// <summary>
        /// This is true only for slice rows that have no slice key.
        /// </summary>
        public bool БезКлюча => ЭтоРазрез && !КлючРазреза.HasValue;

        public string ПодсказкаПерехода => ЭтоРазрез
            ? "Открыть эти записи в ленте"
            : "Открыть записи статьи в ленте";

        /// <summary>
        /// The left indent is 20 units per level, so level 2 gives 40.
        /// </summary>
        public Thickness Отступ => new Thickness(Уровень * 20, 0, 0, 0);

        public string Доля { get; init; } = "";

        public string НеДеньгами { get; init; } = "—";

        /// <summary>Заливка строки.</summary>
        public IBrush ЗаливкаСтроки { get; init; } = Brushes.Transparent;
    }
}
