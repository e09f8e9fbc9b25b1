namespace CybeRio.Core;

/// <summary>Справочники спутника-дневника: статьи с признаком расхода и магазины с
/// принадлежностью к статье.</summary>
public sealed record ФайлСпутника(List<СтатьяСпутника> Статьи, List<МагазинСпутника> Магазины)
{
   /// <summary>Участники учёта.</summary>
   public List<string> Участники { get; init; } = [];

   /// <summary>Кого подставлять в форму записи по умолчанию — null, когда не задан.</summary>
   public string УчастникПоУмолчанию { get; init; }

   /// <summary>Счётчики с последними показаниями.</summary>
   public List<СчётчикСпутника> Счётчики { get; init; } = [];
}
