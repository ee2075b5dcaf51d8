// Replacement for the ExportToExcel library (not served): writes a list of objects to a real .xlsx
// through DocumentFormat.OpenXml, one sheet with a header row of the property names and one row
// per object.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;

namespace ExportToExcel
{
    public static class CreateExcelFile
    {
        public static bool CreateExcelDocument<T>(IEnumerable<T> data, string filePath, string name)
        {
            var properties = typeof(T).GetProperties();
            // Excel takes a sheet name of at most 31 characters, none of them : \ / ? * [ ]
            string sheetName = new string(name.Where(c => ":\\/?*[]".IndexOf(c) < 0).ToArray());
            sheetName = sheetName.Substring(0, Math.Min(31, sheetName.Length));

            using (var document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                workbookPart.Workbook = new Workbook(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = sheetName }));

                sheetData.AppendChild(CreateRow(properties.Select(x => (object)x.Name)));
                foreach (var item in data)
                {
                    sheetData.AppendChild(CreateRow(properties.Select(x => x.GetValue(item))));
                }
            }

            return true;
        }

        private static Row CreateRow(IEnumerable<object> values)
        {
            var row = new Row();
            foreach (var value in values)
            {
                row.AppendChild(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(Convert.ToString(value))) });
            }
            return row;
        }
    }
}
