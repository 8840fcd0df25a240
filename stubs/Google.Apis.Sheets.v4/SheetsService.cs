// Stand-in for the Google.Apis.Sheets.v4 package, which no registry serves here.
// Only the calls GoogleSheetsOutputHandler makes, written as ClientServiceRequest<T> subclasses,
// so that the served Google.Apis library does the HTTP, auth and JSON.
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer) : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource(this);
        }

        public override string Name => "sheets";

        public override string BaseUri => BaseUriOverride ?? "https://sheets.googleapis.com/";

        public override string BasePath => "";

        public override IList<string> Features => Array.Empty<string>();

        public virtual SpreadsheetsResource Spreadsheets { get; }
    }

    public abstract class SheetsBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected SheetsBaseServiceRequest(IClientService service) : base(service)
        {
        }

        [RequestParameter("spreadsheetId", RequestParameterType.Path)]
        public virtual string SpreadsheetId { get; protected set; }

        /// <summary>
        /// Registers only spreadsheetId, unlike the library's base request, which also registers
        /// the standard query parameters such as fields, key, alt and prettyPrint.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            AddParameter("spreadsheetId", "path");
        }

        protected void AddParameter(string name, string type, bool isRequired = true)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = isRequired, ParameterType = type });
        }
    }

    public class SpreadsheetsResource
    {
        private readonly IClientService _service;

        public SpreadsheetsResource(IClientService service)
        {
            _service = service;
            Values = new ValuesResource(service);
        }

        public virtual ValuesResource Values { get; }

        public virtual BatchUpdateRequest BatchUpdate(BatchUpdateSpreadsheetRequest body, string spreadsheetId) => new(_service, body, spreadsheetId);

        public virtual GetRequest Get(string spreadsheetId) => new(_service, spreadsheetId);

        /// <summary>
        /// Takes no ranges or includeGridData parameter, both of which the library's request
        /// offers.
        /// </summary>
        public class GetRequest : SheetsBaseServiceRequest<Spreadsheet>
        {
            public GetRequest(IClientService service, string spreadsheetId) : base(service)
            {
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}";
        }

        public class BatchUpdateRequest : SheetsBaseServiceRequest<BatchUpdateSpreadsheetResponse>
        {
            private readonly BatchUpdateSpreadsheetRequest _body;

            public BatchUpdateRequest(IClientService service, BatchUpdateSpreadsheetRequest body, string spreadsheetId) : base(service)
            {
                _body = body;
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            public override string MethodName => "batchUpdate";
            public override string HttpMethod => "POST";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}:batchUpdate";
            protected override object GetBody() => _body;
        }

        public class ValuesResource
        {
            private readonly IClientService _service;

            public ValuesResource(IClientService service)
            {
                _service = service;
            }

            public virtual GetRequest Get(string spreadsheetId, string range) => new(_service, spreadsheetId, range);

            public virtual UpdateRequest Update(ValueRange body, string spreadsheetId, string range) => new(_service, body, spreadsheetId, range);

            /// <summary>
            /// No majorDimension, valueRenderOption or dateTimeRenderOption parameter here, unlike
            /// the library's request.
            /// </summary>
            public class GetRequest : SheetsBaseServiceRequest<ValueRange>
            {
                public GetRequest(IClientService service, string spreadsheetId, string range) : base(service)
                {
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                    InitParameters();
                }

                [RequestParameter("range", RequestParameterType.Path)]
                public virtual string Range { get; private set; }

                public override string MethodName => "get";
                public override string HttpMethod => "GET";
                public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("range", "path");
                }
            }

            /// <summary>
            /// Lacks the includeValuesInResponse and response render options that the library's
            /// request offers.
            /// </summary>
            public class UpdateRequest : SheetsBaseServiceRequest<UpdateValuesResponse>
            {
                private readonly ValueRange _body;

                public UpdateRequest(IClientService service, ValueRange body, string spreadsheetId, string range) : base(service)
                {
                    _body = body;
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                    InitParameters();
                }

                /// <summary>
                /// Only USER_ENTERED exists in this stub; the library's enum also has RAW and the
                /// unspecified value.
                /// </summary>
                public enum ValueInputOptionEnum
                {
                    [StringValue("USER_ENTERED")]
                    USERENTERED = 2
                }

                [RequestParameter("range", RequestParameterType.Path)]
                public virtual string Range { get; private set; }

                [RequestParameter("valueInputOption", RequestParameterType.Query)]
                public virtual ValueInputOptionEnum? ValueInputOption { get; set; }

                public override string MethodName => "update";
                public override string HttpMethod => "PUT";
                public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}";
                protected override object GetBody() => _body;

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("range", "path");
                    AddParameter("valueInputOption", "query", false);
                }
            }
        }
    }
}
