/*
 * Talks to the recognition service's REST API through RestSharp. The constructor sets the base URL
 * and chooses authentication: a given JWT, or a token obtained by posting the ApiKey to auth.
 * SendToRecognitionAsync creates a package, uploads each input file, records the returned file and
 * image ids on it, and then starts recognition. GetResultAsync fetches the package and maps it
 * through PackageMapper, which uses those ids to tie pages back to files. Every request passes
 * through ValidateResponse, and both public methods retry on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.InfraCore.Logging;
using BralaNia.Client.Exceptions;
using BralaNia.Client.Models;
using BralaNia.Client.Models.Mappers;
using Newtonsoft.Json.Converters;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;
using Package = BralaNia.Client.Models.Package;

namespace BralaNia.Client.Services;

public class SaasClient : IRecognitionService
{
    /// <summary>
    /// Body of the auth reply; only Token is read.
    /// </summary>
    public class AuthResponse
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// Shared by every call; the constructor fixes its base URL, serializer and authenticator once.
    /// </summary>
    private readonly IRestClient _restClient;

    public SaasClient(IRestClient restClient, Settings.SaasClientSettings settings)
    {
        _restClient = restClient;

        // Relative Uri resolution: a base ending in "/svc/" yields ".../svc/api", but ".../svc"
        // without the slash yields ".../api".
        _restClient.BaseUrl = new Uri(new Uri(settings.BaseUrl), "api");
        _restClient.UseNewtonsoftJson();

        // AuthToken is used only when ApiKey is blank, so ApiKey wins when both are set.
        if (string.IsNullOrWhiteSpace(settings.ApiKey) && !string.IsNullOrWhiteSpace(settings.AuthToken))
        {
            _restClient.Authenticator = new JwtAuthenticator(settings.AuthToken);
            return;
        }

        // With neither value set, no authenticator is attached, and a 401 surfaces later through
        // ValidateResponse.
        if (string.IsNullOrWhiteSpace(settings.ApiKey))
        {
            return;
        }

        // A synchronous POST inside the constructor. A blank or undeserializable token throws, and
        // the message includes the status code, which is 0 when no response arrived.
        var request = new RestRequest("auth", Method.POST).AddJsonBody(new { ApiKey = settings.ApiKey });

        var response = _restClient.Post<AuthResponse>(request);

        var authKey = response.Data?.Token;
        if (string.IsNullOrWhiteSpace(authKey))
        {
            throw new Exception($"Код ответа: {(int)response.StatusCode}. Не удалось авторизоваться на сервисе распознавания. Пожалуйста, обратитесь в техподдержку");
        }

        _restClient.Authenticator = new JwtAuthenticator(authKey);
    }

    /// <summary>
    /// The service assigns the new package's id. With no packageId passed, a 422 falls through to
    /// the generic status check.
    /// </summary>
    private async Task<CreatePackageResult> CreatePackageInternalAsync(
        CancellationToken cancellationToken = default)
    {
        var response = await ExecuteRequestInternal<CreatePackageResult>("packages", Method.POST, cancellationToken: cancellationToken);

        ValidateResponse(nameof(CreatePackageInternalAsync), response);

        return response.Data;
    }

    /// <summary>
    /// The file goes as base64 in a JSON Body property, with a 10-minute (600000 ms) timeout.
    /// </summary>
    internal async Task<FileUploadResult> AddFileInternalAsync(int packageId, byte[] imageBytes,
        CancellationToken cancellationToken = default)
    {
        var imageBase64 = Convert.ToBase64String(imageBytes);

        var request = new RestRequest($"files/package/{packageId}", Method.POST);
        request.AddJsonBody(new { Body = imageBase64 });
        request.Timeout = 600000;

        var response = await _restClient.ExecuteAsync<FileUploadResult>(request, cancellationToken);

        ValidateResponse(nameof(AddFileInternalAsync), response, packageId);

        return response.Data;
    }

    private async Task StartRecognitionInternalAsync(int packageId, CancellationToken cancellationToken = default)
    {
        var response = await ExecuteRequestInternal($"packages/{packageId}/start", Method.POST, cancellationToken: cancellationToken);

        ValidateResponse(nameof(StartRecognitionInternalAsync), response, packageId);
    }

    /// <summary>
    /// The query flags ask for barcodes and stamps, which feed Codes and StampsCorresponding. The
    /// raw body is returned alongside so it can be stored as Raw.
    /// </summary>
    private async Task<(Package, byte[] rawBytes)> GetResultInternalAsync(int packageId,
        CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(
            $"packages/{packageId}?includeBarcodes=true&includeStamps=true",
            Method.GET);

        var response = await _restClient.ExecuteAsync<Package>(request, Method.GET, cancellationToken);

        ValidateResponse(nameof(GetResultInternalAsync), response, packageId);

        return (response.Data, response.RawBytes);
    }

    /// <summary>
    /// The selected image ids are posted as Ids, and the unparsed response bytes are returned.
    /// </summary>
    internal async Task<byte[]> GetPdfInternalAsync(int packageId, IEnumerable<int> imagesIds, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest($"images/package/{packageId}/createPdf", Method.POST);
        request.AddJsonBody(new { Ids = imagesIds });

        var response = await _restClient.ExecuteAsync(request, cancellationToken);

        ValidateResponse(nameof(GetPdfInternalAsync), response, packageId);

        return response.RawBytes;
    }

    /// <summary>
    /// The typed overload deserializes Data; the untyped one below serves calls whose body is not
    /// read. The body is attached only when non-null.
    /// </summary>
    private async Task<IRestResponse<T>> ExecuteRequestInternal<T>(string relativePath, Method method, object body = null, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(relativePath, method);

        if (body != null)
        {
            request.AddJsonBody(body);
        }

        return await _restClient.ExecuteAsync<T>(request, method, cancellationToken);
    }

    private async Task<IRestResponse> ExecuteRequestInternal(string relativePath, Method method, object body = null, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(relativePath, method);

        if (body != null)
        {
            request.AddJsonBody(body);
        }

        return await _restClient.ExecuteAsync(request, method, cancellationToken);
    }

    /// <summary>
    /// The checks run in order. A 422 throws UnprocessableEntityException with the body, but only
    /// when a package id is known. A 401 throws an access error. Any other status of 400 or above
    /// throws with the action, the package and the URI. A transport failure, which has status 0, is
    /// rethrown last.
    /// </summary>
    private static void ValidateResponse(string action, IRestResponse response, int? packageId = null, int? imageId = null)
    {
        if (response.StatusCode == HttpStatusCode.UnprocessableEntity && packageId.HasValue)
        {
            throw new UnprocessableEntityException(action, packageId.Value, response.Content);
        }

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new HttpRequestException("Ошибка доступа к API сервиса распознавания. Проверьте токен в конфигурационном файле");
        }

        if ((int)response.StatusCode >= 400)
        {
            throw new HttpRequestException(action + " " +
                                           (packageId.HasValue ? $"для пакета {packageId}" : string.Empty) +
                                           ": " +
                                           (imageId.HasValue ? $"для изображения {imageId}" : string.Empty) +
                                           ":" +
                                           $"запрос к {response.ResponseUri} завершился с ошибкой со статусом {(int)response.StatusCode} " +
                                           $"({response.StatusDescription})", response.ErrorException);
        }

        // This covers timeouts or connection errors, which have no HTTP status.
        if (response.ErrorException != null)
        {
            throw response.ErrorException;
        }
    }

    /// <summary>
    /// Each attempt creates a fresh package, so a failure after creation leaves the earlier package
    /// behind. curTry runs from 0 to 10, giving up to 11 attempts 4 seconds apart; the failure at
    /// curTry 10 is rethrown.
    /// </summary>
    public async Task<int> SendToRecognitionAsync(InputData data)
    {
        var curTry = 0;

        while (true)
        {
            try
            {
                var result = await CreatePackageInternalAsync();
                var packageId = result.PackageId;

                foreach (var file in data.Files)
                {
                    var fileAddResult = await AddFileInternalAsync(packageId, file.Content);
                    // Ids are stored as strings because PackageMapper matches page ids through
                    // ToString.
                    file.RecognitionFilesIds = fileAddResult.Files?.Select(f => f.Id.ToString()) ?? Enumerable.Empty<string>().ToList();
                    // Image ids from all files produced by this one upload are flattened into one
                    // list.
                    file.RecognitionImagesIds = fileAddResult.Files?.SelectMany(uploadedFile => uploadedFile.Images.Select(image => image.Id.ToString()))
                        .ToList() ?? Enumerable.Empty<string>().ToList();
                }

                await StartRecognitionInternalAsync(packageId);

                return packageId;
            }
            catch
            {
                LogManager.GetLogger().Warning($"Непредвиденная ошибка при попытке отправки на сервис распознавания. Попытка {curTry + 1}/10");

                if (curTry == 10)
                {
                    throw;
                }

                await Task.Delay(4000);
            }

            curTry++;
        }
    }

    /// <summary>
    /// It retries just as sending does. Errors thrown while mapping also trigger a retry. A package
    /// that is still Recognizing counts as a successful result, so the caller must poll until it
    /// changes.
    /// </summary>
    public async Task<RecognitionResult> GetResultAsync(int id, IReadOnlyCollection<InputFile> inputFiles)
    {
        var curTry = 0;

        while (true)
        {
            try
            {
                var result = await GetResultInternalAsync(id);

                // Item1 is the package; rawBytes becomes RecognitionResult.Raw.
                return result.Item1.ToRecognitionResult(result.rawBytes, inputFiles);
            }
            catch
            {
                LogManager.GetLogger().Warning($"Непредвиденная ошибка при попытке получения результата распознавания. Попытка {curTry + 1}/10");

                if (curTry == 10)
                {
                    throw;
                }

                await Task.Delay(4000);
            }

            curTry++;
        }
    }
}
