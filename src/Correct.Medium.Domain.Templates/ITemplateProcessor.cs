/*
 * Contract for filling {…} placeholders in a template and for reading the format part written
 * after a placeholder's colon.
 */
using Correct.Medium.Domain.Configuration.Fields;

namespace Correct.Medium.Domain.Templates
{
    public interface ITemplateProcessor
    {
        /// <summary>
        /// Применить переменные шаблона
        /// </summary>
        /// <param name="template"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        string Process(string template, TemplateData data, string? unrecognizedFieldTemplate, IFieldSettingsResolver fieldSettingsResolver, int? rowIndex = null);

        /// <summary>
        /// Returns YMTHD when no format is given.
        /// </summary>
        string GetFieldFormat(string template);
    }
}
