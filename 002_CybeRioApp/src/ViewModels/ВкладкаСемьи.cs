using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

/// <summary>Вкладка в экране семьи: роль и подпись.</summary>
public sealed record ВкладкаСемьи(РольВСемье Роль, string Подпись);
