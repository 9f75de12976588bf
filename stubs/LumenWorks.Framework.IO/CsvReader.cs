// Stand-in for LumenWorks' CSV reader, which no package registry here serves: the members the
// program calls, with the parsing handed on to CsvHelper's CsvParser.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly CsvParser _parser;
        private string[] _record = new string[0];

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            _parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = delimiter.ToString() });
            if (hasHeaders)
            {
                _parser.Read();
            }
        }

        public bool ReadNextRecord()
        {
            if (!_parser.Read())
            {
                return false;
            }
            _record = _parser.Record;
            return true;
        }

        public string this[int field]
        {
            get { return _record[field]; }
        }

        public void Dispose()
        {
            _parser.Dispose();
        }
    }
}
