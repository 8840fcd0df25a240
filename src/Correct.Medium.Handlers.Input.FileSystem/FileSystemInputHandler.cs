/*
 * Moves files through a chain of folders. Handle picks up files from the input folder, optionally
 * searching subfolders, reads their bytes and moves them into the processing folder under unique
 * timestamped names. After processing, OnOutputSuccess sends them to the success folder, or splits
 * them between that folder and a folder for documents missing required fields; OnError sends them
 * to the error folder instead. Each move rewrites the InputFile's Location, so the next move
 * starts from wherever the previous one left the file. At startup RestoreAndRestart clears
 * leftovers from the processing folder into the error folder, and Validate checks that each folder
 * exists and can be read or written.
 */
using Correct.Medium.Domain.Templates;

namespace Correct.Medium.Handlers.Input.FileSystem
{
    public class FileSystemInputHandler : Domain.Handlers.IInputHandler
    {
        private readonly HandlerSettings _settings;
        /// <summary>
        /// The resolver and template processor are used only by OnOutputSuccess, to decide whether
        /// a document has all its required fields.
        /// </summary>
        private readonly Domain.Configuration.Fields.IFieldSettingsResolver _fieldSettingsResolver;
        private readonly Domain.Templates.ITemplateProcessor _templateProcessor;

        public FileSystemInputHandler(HandlerSettings settings, Domain.Configuration.Fields.IFieldSettingsResolver fieldSettingsResolver, Domain.Templates.ITemplateProcessor templateProcessor)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _fieldSettingsResolver = fieldSettingsResolver ?? throw new ArgumentNullException(nameof(fieldSettingsResolver));
            _templateProcessor = templateProcessor ?? throw new ArgumentNullException(nameof(templateProcessor));
        }

        /// <summary>
        /// Restarting is supported by moving leftover files to the error folder; continuing with
        /// restored data is not, so RestoreAndContinue throws.
        /// </summary>
        public bool CanRestoreAndRestart
        {
            get { return true; }
        }

        public bool CanRestoreAndContinue
        {
            get { return false; }
        }

        public void RestoreAndRestart()
        {
            // Only the top level of the processing folder is read. When MaxFilesInPackage is
            // positive, only that many files are taken, so any leftovers beyond the limit stay
            // where they are.
            Domain.Handlers.InputData data = GetFilesInDirectory(_settings.ProcessingDirectory, _settings.SearchPattern, false);
            try
            {
                // A failed move is wrapped in a FatalException that names the processing and error
                // folders and keeps the original error as the inner exception.
                OnError(data);
            }
            catch (Exception exc)
            {
                throw new Domain.FatalException($"При запуске службы, в папке \"{_settings.ProcessingDirectory}\" были обнаружены файлы. Их не удалось пометить как ошибочные, т.к. не удалось переместить их в папку \"{_settings.ErrorDirectory}\". Подробности приведены во внутреннем исключении", exc);
            }
        }

        public Dictionary<int, Domain.Handlers.InputData> RestoreAndContinue() => throw new NotSupportedException($"{nameof(FileSystemInputHandler)} не поддерживает продолжение обработки восстановленных файлов");

        public Domain.Handlers.InputData Handle()
        {
            InfraCore.Logging.LogManager.GetLogger().Debug("FileSystemInputHandler: будет выполнен поиск файлов в папке");
            // Subfolders are searched only if RecursiveSearch is set, and files that cannot be
            // read are skipped and left in the input folder.
            Domain.Handlers.InputData data = GetFilesInDirectory(_settings.InputDirectory, _settings.SearchPattern, _settings.RecursiveSearch);
            InfraCore.Logging.LogManager.GetLogger().Debug($"{nameof(FileSystemInputHandler)}: поиск файлов в папке завершен. Найдено файлов: {data.Files.Count} шт.");
            // When nothing is found, the empty data is returned and no file is moved.
            if (!data.Files.Any())
            {
                return data;
            }
            
            // Timestamps make the names unique, so same-named files from different subfolders do
            // not overwrite each other in the flat processing folder. Each Location now points
            // into the processing folder.
            Move(data, _settings.ProcessingDirectory, true, false); // уникально именуется
            InfraCore.Logging.LogManager.GetLogger().Debug("FileSystemInputHandler: найденные файлы перемещены в папку " + _settings.ProcessingDirectory);
            return data;
        }


        /// <summary>
        /// No files are moved here; they stay in the processing folder until OnOutputSuccess or
        /// OnError moves them.
        /// </summary>
        public void OnSuccess(int packageId, Domain.Handlers.InputData data)
        {
            // Ничего не делаем
        }

        /// <summary>
        /// Must match the key used for the Autofac registration in HandlerModule.
        /// </summary>
        public string Key => "FileSystem";



        /// <summary>
        /// Null data is ignored. Files keep their timestamped names, and a same-named file already
        /// in the error folder is overwritten.
        /// </summary>
        public void OnError(Domain.Handlers.InputData data)
        {
            if (data != null)
                Move(data, _settings.ErrorDirectory, false, false);
        }

        /// <summary>
        /// Returns at the first hard failure, a blank path or a missing folder that cannot be
        /// created; otherwise it collects read errors and, when asked, write errors. Nothing is
        /// ever added to the warnings list here.
        /// </summary>
        private (IEnumerable<Domain.Validation.ValidationError>, IEnumerable<Domain.Validation.ValidationWarning>) ValidateFolder(string folderPath, string folderParameterName, string folderParameterDescription, bool checkWriteAccess)
        {
            List<Domain.Validation.ValidationError> errors = new List<Domain.Validation.ValidationError>();
            List<Domain.Validation.ValidationWarning> warnings = new List<Domain.Validation.ValidationWarning>();

            if(string.IsNullOrWhiteSpace(folderPath))
            {
                errors.Add(new($"Ошибка папки: {folderParameterName} ({folderParameterDescription}). Папка не указана. Проверьте файл конфигурации"));
               return (errors, warnings);
            }
            else
            {
                // A missing folder is created during validation, so a successful check leaves the
                // folder in place.
                if(!Directory.Exists(folderPath))
                {
                    try
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    catch
                    {
                        errors.Add(new($"Ошибка папки: {folderParameterName} ({folderParameterDescription}). Папка не найдена, и не может быть создана. Проверьте правильность пути и права пользователя на запись"));
                        return (errors, warnings);
                    }
                }

                //а теперь проверим наличие прав и на чтение и на запись.
                //Нужно, т.к. ошибки доступа могут возникать при попытках записи в эту папку, а они происходят уже в непонятном месте.
                try
                {
                    Directory.EnumerateFiles(folderPath);
                }
                catch(UnauthorizedAccessException)
                {
                    errors.Add(new($"Ошибка папки: {folderParameterName} ({folderParameterDescription}). Папка найдена, но доступ на чтение отсутствует. Проверьте права пользователя"));
                }

                if (checkWriteAccess)
                {
                    // Write access is probed by creating an empty temp.tmp in the folder; an
                    // existing file with that name is overwritten and then deleted.
                    string tempFileName = Path.Combine(folderPath, "temp.tmp");
                    try
                    {
                        File.WriteAllText(tempFileName, string.Empty);
                    }
                    catch
                    {
                        errors.Add(new($"Ошибка папки: {folderParameterName} ({folderParameterDescription}). Папка найдена, но доступ на запись отсутствует. Проверьте права пользователя"));
                    }
                    finally
                    {
                        // Deletion failures are ignored, so a cleanup problem adds no second
                        // error.
                        try
                        {
                            File.Delete(tempFileName);
                        }
                        catch { }
                    }
                }
            }

            return (errors, warnings);
        }

        /// <summary>
        /// The input folder is only read, so it skips the write check, while the processing,
        /// success and error folders receive moved files and are write-checked. Errors from all
        /// four folders are combined rather than stopping at the first bad one.
        /// </summary>
        public Domain.Validation.ValidationResult Validate()
        {
            List<Domain.Validation.ValidationError> errors = new();
            List<Domain.Validation.ValidationWarning> warnings = new();

            (IEnumerable<Domain.Validation.ValidationError> _errors, IEnumerable<Domain.Validation.ValidationWarning> _warnings) = ValidateFolder(_settings.InputDirectory, nameof(_settings.InputDirectory), "папка, из которой забираются файлы на обработку", false);
            errors.AddRange(_errors);
            warnings.AddRange(_warnings);

            (_errors, _warnings)  = ValidateFolder(_settings.ProcessingDirectory, nameof(_settings.ProcessingDirectory), "папка, в которую помещаются файлы, находящиеся в обработке", true);
            errors.AddRange(_errors);
            warnings.AddRange(_warnings);

            (_errors, _warnings)  = ValidateFolder(_settings.SuccessDirectory, nameof(_settings.SuccessDirectory), "папка, в которую помещаются обработанные файлы", true);
            errors.AddRange(_errors);
            warnings.AddRange(_warnings);

            (_errors, _warnings)  = ValidateFolder(_settings.ErrorDirectory, nameof(_settings.ErrorDirectory), "папка, в которую помещаются файлы, в процессе обработки которых произошла ошибка", true);
            errors.AddRange(_errors);
            warnings.AddRange(_warnings);


            // The constructor takes warnings first, then errors.
            return new(warnings, errors);
        }

        public void OnOutputSuccess(int packageId, Domain.Handlers.InputData data, Domain.Recognition.RecognitionResult recognitionResult)
        {
            // When set, input files from pages of documents whose required fields all have values
            // go to SuccessDirectory, and every other file in the package goes to
            // DocumentsWithoutRequiredFieldsDirectory.
            if(_settings.UseDirectoryForDocumentsWithoutRequiredFields)
            {
                Domain.Handlers.InputData dataForSuccessDirectory =
                new(
                recognitionResult.Documents
                    .Where(d => d.AllRequiredFieldsHasValue(packageId, _templateProcessor, _fieldSettingsResolver))
                    .SelectMany(d => d.Pages.Select(p => p.InputFile)));


                // The split is made against the success set, so a file whose pages belong to no
                // complete document, including a file in no document at all, goes to the
                // missing-fields folder.
                Domain.Handlers.InputData dataForDocumentsWithoutFieldsDirectory =
                new(data.Files.Where(f => !dataForSuccessDirectory.Files.Contains(f)));

                // Both moves keep the current names and overwrite same-named files in the target
                // folders.
                Move(dataForSuccessDirectory, _settings.SuccessDirectory, false, false);
                Move(dataForDocumentsWithoutFieldsDirectory, _settings.DocumentsWithoutRequiredFieldsDirectory, false, false);
            }
            else // все в одну папку
            {
                Move(data, _settings.SuccessDirectory, false, false);
            }
        }

        /// <summary>
        /// Creates the target folder if needed, moves each file and updates its Location in place,
        /// so the caller's InputData follows the new path. appendTimestamp adds an underscore and
        /// an 18-digit yyyyMMddHHmmssffff stamp before the extension, and removeTimestamp strips
        /// such a stamp.
        /// </summary>
        private static void Move(Domain.Handlers.InputData data, string newDirectory, bool appendTimestamp, bool removeTimestamp)
        {
            if (!Directory.Exists(newDirectory))
            {
                Directory.CreateDirectory(newDirectory);
            }
            foreach (Domain.Handlers.InputFile f in data.Files)
            {
                // The stamp is read for each file, so files moved in one call can get different
                // stamps.
                string timestamp = appendTimestamp ? $"_{DateTimeOffset.Now:yyyyMMddHHmmssffff}" : string.Empty;
                string fileName = Path.GetFileNameWithoutExtension(f.Location) + timestamp + Path.GetExtension(f.Location);

                if (removeTimestamp)
                {
                    // The pattern matches the stamp together with the extension. For example,
                    // report_<18 digits>.pdf becomes report, and the extension is then added back
                    // to give report.pdf.
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"_\d{18}" + Path.GetExtension(f.Location));
                    fileName = rg.Replace(fileName, string.Empty);
                    fileName += Path.GetExtension(f.Location);
                }

                string newLocation = Path.Combine(newDirectory, fileName);
                // Only for timestamped moves: while the name is taken, a counter is inserted
                // before the stamp, for example scan_<stamp>.pdf, then scan_1_<stamp>.pdf, then
                // scan_2_<stamp>.pdf.
                for (int i = 1; appendTimestamp && File.Exists(newLocation); i++) // одноименные файлы из подпапок в один момент времени
                    newLocation = Path.Combine(newDirectory, Path.GetFileNameWithoutExtension(f.Location) + $"_{i}" + timestamp + Path.GetExtension(f.Location));

                // If a move throws, the files before it have already been moved with their
                // Location updated, and the remaining files stay where they were.
                File.Move(f.Location, newLocation, true);

                f.Location = newLocation;
            }
        }

        /// <summary>
        /// Creates the folder if it is missing, lists the files and reads each one into an
        /// InputFile that holds the bare file name, the bytes and the full path.
        /// </summary>
        private Domain.Handlers.InputData GetFilesInDirectory(string directory, string searchPattern, bool searchRecursive)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            SearchOption searchOptions = searchRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // A blank pattern means all files. Otherwise the pattern is split on '|'; for example,
            // "*.pdf|*.tif" runs two searches and joins their results in that order.
            string[] files = string.IsNullOrWhiteSpace(searchPattern) ? Directory.GetFiles(directory, "*.*", searchOptions) : searchPattern.Split("|", StringSplitOptions.RemoveEmptyEntries).SelectMany(p => Directory.GetFiles(directory, p, searchOptions)).ToArray();

            // The limit is applied before reading, so files beyond MaxFilesInPackage are neither
            // read nor moved and are left in the folder.
            if (!_settings.SendAllFoundFilesToProcessingAtTheSameTime)
            {
                //ограничим пакет файлов

                files = files.Take(_settings.MaxFilesInPackage).ToArray();
            }

           return new(files.Select(f =>
            {
                string fileName = Path.GetFileName(f);
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(f);
                }
                catch (Exception exc)
                {
                    // Unreadable files, such as ones still being copied or held open, are logged
                    // and dropped, so a package can hold fewer than MaxFilesInPackage files even
                    // when more were found.
                    InfraCore.Logging.LogManager.GetLogger().Warning("Не удалось прочитать данные из файла " + f + ". Возможно, файл еще не докопирован или кем-то открыт", exc);
                    return null;
                }

                return new Domain.Handlers.InputFile(fileName, data, f);
            }).Where(f => f != null ));
        }
    }
}
