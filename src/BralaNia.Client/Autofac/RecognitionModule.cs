/*
 * Registers the recognition services with Autofac. The settings passed to the constructor become
 * one shared instance that any component can resolve.
 */
using Autofac;
using Correct.Medium.Domain.Recognition;
using BralaNia.Client.Services;
using BralaNia.Client.Settings;
using RestSharp;

namespace BralaNia.Client.Autofac
{
	/// <summary>
	/// Модуль, регистрирующий сервис распознавания
	/// </summary>
	/// <param name="saasSettings">Настройки сервиса распознавания</param>
	public class RecognitionModule(SaasClientSettings saasSettings) : Module
	{
		/// <summary>
		/// Null settings fail when the module is constructed, not later at resolve time.
		/// </summary>
		private readonly SaasClientSettings _saasSettings = saasSettings ?? throw new ArgumentNullException(nameof(saasSettings));

		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<SaasClient>()
				.AsSelf()
				.As<IRecognitionService>();

			// No lifetime is set, so Autofac creates a new RestClient for each resolve of
			// IRestClient.
			builder.RegisterType<RestClient>()
				.As<IRestClient>();

			builder.RegisterType<PdfCreator>()
				.As<IPdfCreator>();

			builder
				.Register(_ => _saasSettings)
				.AsSelf()
				.SingleInstance();
		}
	}
}
