using System;
using System.Threading;
using Avalonia.Threading;
using CybeRio.Data;
using CybeRio.Головоломка;

namespace CybeRio.App.Views
{
	/// <summary>Итог работы, запущенной через Выполняя: значение или беда.</summary>
	public sealed record ИтогРаботы<T>
	{
		public T? Значение { get; init; }

		/// <summary>Исключение, брошенное работой.</summary>
		public Exception? Беда { get; init; }

		/// <summary>Пользователь отменил операцию.</summary>
		public bool Отменено { get; init; }

		/// <summary>Действие отказано встроенной политикой вместо интерактивного подтверждения.</summary>
		public bool Отказано { get; init; }

		/// <summary>Последнее сообщение вывода.</summary>
		public string? Слова { get; init; }

		/// <summary>Была ли шкала хотя бы раз показана перед возвратом значения.</summary>
		public bool БылаВидна { get; init; }

		/// <summary>Возвращает <c>true</c>, когда операция завершена успешно.</summary>
		public bool Удалось => Беда == null && !Отменено && !Отказано;

		/// <summary>
		/// Перебрасывает исключение, сохранённое в итоге, с исходным stack trace.
		/// </summary>
		public void БросьБеду()
		{
			// Does nothing when there is no exception.
			if (Беда != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(Беда);
		}
	}

	/// <summary>
	/// Ход работы: что сказать шкале и где взять отмену. Когда показа нет, сообщение попадает
	/// в Занятость.ПоследнийХод.
	/// </summary>
	public sealed class ХодРаботы
	{
		private readonly IПоказЗанятости? _показ;

		// Слово и доля одного хода уходят одним кадром: иначе шкала показывала бы слово одной работы
		// при доле другой — каждое занятие их задавало по отдельности.
		private string? _текст;
		private double? _доля;
		private bool _ждёт;
		private readonly object _замок = new();

		internal ХодРаботы(IПоказЗанятости? показ, CancellationToken отмена)
		{
			_показ = показ;
			Отмена = отмена;
		}

		/// <summary>Отмена работы.</summary>
		public CancellationToken Отмена { get; }

		/// <summary>Перед шкалой — слово. Из фонового потока постучит сама.</summary>
		public void Сказать(string текст)
		{
			lock (_замок) _текст = текст;
			Отправить();
		}

		/// <summary>Перед шкалой — доля. Работа не знает пределов — шкала бежит в движении. Из фонового потока постучит сама.</summary>
		public void Доля(double? доля)
		{
			// Out-of-range values are clamped to 0..1, e.g. 1.3 becomes 1; null means
			// indeterminate.
			lock (_замок) _доля = доля is { } d ? Math.Clamp(d, 0, 1) : null;
			Отправить();
		}

		/// <summary>Перед шкалой — доля в штуках. Если пределы не знает — шкала скачет вдогонку.</summary>
		public void Доля(long сделано, long всего)
			=> Доля(всего <= 0 ? null : (double)сделано / всего);

		/// <summary>Работа несёт свои слова по IProgress — каждое из них шкала встречает сама.</summary>
		public IProgress<string> Текстом => new ПрогрессТекстом(this);

		private void Отправить()
		{
			void Показать()
			{
				string? текст;
				double? доля;
				lock (_замок)
				{
					// The flag is cleared before reading the fields, so an update arriving after
					// this lock schedules a fresh post instead of being lost.
					_ждёт = false;
					текст = _текст;
					доля = _доля;
				}
				_показ!.Ход(текст, доля);
			}

			// Without a display only the last word is kept; fractions are dropped.
			if (_показ == null)
			{
				lock (_замок) Занятость.ПоследнийХод = _текст;
				return;
			}

			lock (_замок)
			{
				// Coalescing: while one post is pending, later calls only overwrite the fields, so
				// a burst of updates costs one UI callback that shows the newest word and fraction
				// together.
				if (_ждёт)
					return;

				_ждёт = true;
			}

			// Posting with a flowing ExecutionContext would capture the caller's async locals into
			// the UI callback; flow is suppressed only if it is not already, since SuppressFlow
			// throws when flow is already suppressed.
			if (ExecutionContext.IsFlowSuppressed())
				Dispatcher.UIThread.Post(Показать);
			else
			{
				using (ExecutionContext.SuppressFlow())
					Dispatcher.UIThread.Post(Показать);
			}
		}

		/// <summary>Ход без работы: слово не уйдёт в никуда; работа сама разберёт, дали ли хоть раз.</summary>
		internal bool Статично(string текст)
		{
			// False tells the caller the word was not shown anywhere.
			if (_показ == null)
				return false;

			_показ.Итог(текст);
			return true;
		}

		/// <summary>
		/// Работа несёт свои слова по IProgress — каждое слово уходит шкале через Сказать.
		/// </summary>
		private sealed class ПрогрессТекстом(ХодРаботы ход) : IProgress<string>
		{
			public void Report(string value)
				=> ход.Сказать(value);
		}
	}
}
