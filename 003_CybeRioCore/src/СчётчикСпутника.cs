namespace CybeRio.Core;

/// <summary>Один показатель учёта в спутнике-дневнике — счётчик или машина.</summary>
/// <remarks>Это счётчик с последним снятым показанием и датой: машина —
/// одометр с километражом. Многозонный счётчик помнит показания по зонам.</remarks>
public sealed record СчётчикСпутника(
   Guid Ид, string Название, string Мера, int Знаков,
   decimal? Последнее, DateOnly? На, bool Машина = false)
{
   /// <summary>Число зон счётчика — 1 у обычного, 2 и больше у многозонного.</summary>
   public int Зон { get; init; } = 1;

   /// <summary>Последние показания по зонам — у многозонного счётчика, null у простого.</summary>
   public IReadOnlyList<decimal> Последние { get; init; }

   /// <summary>Питомец — дневник роста; зона у него всегда одна.</summary>
   public bool Питомец { get; init; }
}
