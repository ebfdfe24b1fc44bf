// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader (the LumenWorks CSV reader, not served by a registry).
// Only what 001 DNBCurrencyService calls: the (Stream, bool, Encoding) constructor, ReadNextRecord, the
// field indexer and Dispose. The parsing is handed on to CsvHelper's reader, set to the reader's defaults:
// comma delimiter, '"' quotes, '#' comment lines, empty lines skipped, values trimmed.
namespace LumenWorks.Framework.IO.Csv
{
    using System;
    using System.IO;
    using System.Text;

    public class CsvReader : IDisposable
    {
        private readonly CsvHelper.CsvReader reader;

        public CsvReader(Stream stream, bool hasHeaders, Encoding encoding)
        {
            CsvHelper.CsvReaderOptions options = new CsvHelper.CsvReaderOptions
            {
                HasHeader = hasHeaders,
                Encoding = encoding,
                Separator = ',',
                CommentPrefix = '#',
                SkipEmptyLines = true,
                TrimWhitespace = true,
            };
            reader = CsvHelper.CsvReader.Create(stream, options, false);
        }

        /// <summary>
        /// Moves to the next record; false at the end of the data.
        /// </summary>
        public bool ReadNextRecord()
        {
            return reader.Read();
        }

        /// <summary>
        /// The field at the index in the current record.
        /// </summary>
        public string this[int field]
        {
            get
            {
                if (field < 0 || field >= reader.FieldCount)
                    throw new ArgumentOutOfRangeException(nameof(field));
                return reader.GetString(field);
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
