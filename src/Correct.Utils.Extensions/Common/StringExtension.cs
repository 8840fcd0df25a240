namespace Correct.Utils.Extensions.Common
{
    public static class StringExtension
    {
        /// <summary>
        /// Обволакивает <see cref="source"/> некоторыми символами (<see cref="wrapSymbols"/>)
        /// </summary>
        /// <param name="source">Обволакиваемый символ</param>
        /// <param name="wrapSymbols">С помощью чего обволакивать символ</param>
        public static string Wrap(this string source, string wrapSymbols)
        {
            // A null or empty wrapSymbols returns source unchanged; otherwise the same symbols go
            // on both sides, so "a" with "'" gives "'a'".
            source.ThrowIfNull(nameof(source));

            if (!string.IsNullOrEmpty(wrapSymbols))
            {
                return $"{wrapSymbols}{source}{wrapSymbols}";
            }

            return source;
        }
    }
}
