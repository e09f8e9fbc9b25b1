namespace CybeRio.App.ViewModels;

/// <summary>
/// Фильтр дерева категорий / счетов. Совпадающий узел попадает в выборку ВМЕСТЕ с поддеревом, а узел,
/// у которого совпал кто-то из потомков, — вместе с найденными потомками.
/// </summary>
public static class ПоискВДереве
{
	/// <summary>Без учёта регистра — «прод» находит и «Продукты». Пустая строка запроса не совпадает ни с чем.</summary>
	public static bool Совпадает(string название, string искомое)
		=> искомое.Length > 0 && название.Contains(искомое, StringComparison.CurrentCultureIgnoreCase);

	public static IEnumerable<T> Отобрать<T>(IEnumerable<T> корни,
		Func<T, string> название, Func<T, IEnumerable<T>> дети, string искомое)
		=> Отобрать(корни, у => Совпадает(название(у), искомое), дети);

	public static IEnumerable<T> Отобрать<T>(IEnumerable<T> корни,
		Func<T, bool> совпадает, Func<T, IEnumerable<T>> дети)
	{
		foreach (T узел in корни)
		{
			if (совпадает(узел))
			{
				yield return узел;
				// A matching node brings its whole subtree, even children that do not match.
				foreach (T дитя in Всё(дети(узел), дети)) yield return дитя;
			}
			else
			{
				// Materialized first, because the parent is yielded only if some descendant
				// matched and must come before them.
				var внутри = Отобрать(дети(узел), совпадает, дети).ToList();
				if (внутри.Count > 0)
				{
					yield return узел;
					foreach (T с in внутри) yield return с;
				}
			}
		}
	}

	/// <summary>
	/// Depth-first, each node before its children, the same order the filter yields.
	/// </summary>
	private static IEnumerable<T> Всё<T>(IEnumerable<T> узлы, Func<T, IEnumerable<T>> дети)
	{
		foreach (T узел in узлы)
		{
			yield return узел;
			foreach (T дитя in Всё(дети(узел), дети)) yield return дитя;
		}
	}
}
