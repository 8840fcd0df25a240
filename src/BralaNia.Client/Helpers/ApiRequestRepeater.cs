using System.Net.Http;
using System.Net.Sockets;
using System.Net;

namespace BralaNia.Client.Helpers
{
	/// <summary>
	/// Обертка в репитер запросов
	/// </summary>
	public static class ApiRequestRepeater
	{
		/// <summary>
		/// Выполнить запрос с повторной отправкой при ошибке
		/// </summary>
		/// <param name="getRequest">Отправляемый запрос</param>
		/// <param name="maxAttemptsCount">Количество повторов в случае ошибки</param>
		/// <param name="attemptsDelay">Задержка между попытками</param>
		public static void ExecuteRequestWithRepeat(Action getRequest, uint maxAttemptsCount = 10, TimeSpan attemptsDelay = default)
			=> ExecuteRequestWithRepeatAsync(() =>
			{
				// A synchronous throw still happens inside the retry loop's try, so it is retried.
				getRequest();
				return Task.CompletedTask;
			}, maxAttemptsCount, attemptsDelay)
				.GetAwaiter().GetResult();

		/// <summary>
		/// Выполнить запрос с повторной отправкой при ошибке
		/// </summary>
		/// <param name="getRequest">Отправляемый запрос</param>
		/// <param name="maxAttemptsCount">Количество повторов в случае ошибки</param>
		/// <param name="attemptsDelay">Задержка между попытками</param>
		/// <param name="cancellationToken">Токен для отмены запроса</param>
		public static async Task ExecuteRequestWithRepeatAsync(Func<Task> getRequest, uint maxAttemptsCount = 10, TimeSpan attemptsDelay = default, CancellationToken cancellationToken = default)
			=> await ExecuteRequestWithRepeatAsync<Task<int>>(async () =>
			{
				// The inner result is a throwaway placeholder and is discarded.
				await getRequest();
				return Task.FromResult(0);
			}, maxAttemptsCount, attemptsDelay, cancellationToken);

		/// <summary>
		/// Выполнить запрос с повторной отправкой при ошибке
		/// </summary>
		/// <typeparam name="T">Тип принимаемого запроса</typeparam>
		/// <param name="getRequest">Отправляемый запрос</param>
		/// <param name="maxAttemptsCount">Количество повторов в случае ошибки</param>
		/// <param name="attemptsDelay">Задержка между попытками</param>
		public static T ExecuteRequestWithRepeat<T>(Func<T> getRequest, uint maxAttemptsCount = 10, TimeSpan attemptsDelay = default)
			=> ExecuteRequestWithRepeatAsync(() => Task.FromResult(getRequest()), maxAttemptsCount, attemptsDelay)
				.GetAwaiter().GetResult();

		/// <summary>
		/// Выполнить запрос с повторной отправкой при ошибке
		/// </summary>
		/// <typeparam name="T">Тип принимаемого запроса</typeparam>
		/// <param name="getRequest">Отправляемый запрос</param>
		/// <param name="maxAttemptsCount">Количество повторов в случае ошибки</param>
		/// <param name="attemptsDelay">Задержка между попытками</param>
		/// <param name="cancellationToken">Токен для отмены запроса</param>
		public static async Task<T> ExecuteRequestWithRepeatAsync<T>(Func<Task<T>> getRequest, uint maxAttemptsCount = 10, TimeSpan attemptsDelay = default, CancellationToken cancellationToken = default)
		{
			// A zero delay equals default, so it becomes 2 seconds and cannot turn off waiting.
			if (attemptsDelay == default)
				attemptsDelay = TimeSpan.FromSeconds(2);

			// The count includes the first call: with 10 and the 2-second default, a failing
			// request runs 10 times with 9 waits (18 seconds).
			if (maxAttemptsCount == 0)
				throw new ArgumentException($"Максимальное количество запросов должно быть положительным", nameof(maxAttemptsCount));

			int attemptsCount = 0;

			while (true)
			{
				try
				{
					// Counted before the call so the check in catch sees the attempt that just
					// failed.
					attemptsCount++;
					return await getRequest();
				}
				catch (Exception exception) when (
					exception is HttpRequestException ||
					exception is SocketException ||
					exception is WebException ||
					(exception is AggregateException aggregateException &&
					(aggregateException.InnerExceptions.OfType<HttpRequestException>().Any() ||
					aggregateException.InnerExceptions.OfType<SocketException>().Any() ||
					aggregateException.InnerExceptions.OfType<WebException>().Any())))
				{
					// Only network-type failures get here; any other exception leaves at once
					// without a retry.
					if (attemptsCount >= maxAttemptsCount)
					{
						// A bare throw keeps the last failure's original stack trace.
						throw;
					}
					// Cancellation is checked only while waiting and then ends the loop with a
					// cancellation exception.
					await Task.Delay(attemptsDelay, cancellationToken);
				}
			}
		}
	}
}
