/*
 * Holds the Google Sheets output configuration: target spreadsheet, field-to-column mapping,
 * confidence colours, sheet routing and optional duplicate detection.
 */
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Configuration.Sheets;
using System;
using System.Collections.Generic;
using System.IO;

namespace Correct.Medium.Handlers.Output.GoogleSheets
{
    [HandlerSettings]
    public class HandlerSettings
    {
        private string? _serviceAccountCredentials;

        public string? ApiKey { get; set; }

        public string? BaseUri { get; set; }

        public string SheetId { get; set; }

        public string SheetName { get; set; }

        public ConfidenceSettings ConfidenceSettings { get; set; }

        /// <summary>
        /// Null turns duplicate checking off.
        /// </summary>
        public DuplicateDocumentSettings? DuplicateDocumentSettings { get; set; }

        /// <summary>
        /// Keyed by field name; each Field's ColumnIndex is zero-based.
        /// </summary>
        public Dictionary<string, Field> FieldsSettings { get; set; }

        public SheetsSettings SheetsSettings { get; set; }
        
        /// <summary>
        /// Read from google.json in the application base directory on first access and cached
        /// afterwards.
        /// </summary>
        public string ServiceAccountCredentials => _serviceAccountCredentials ??= File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "google.json"));
    }
}
