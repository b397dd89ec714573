/*
 * Turns CSV rows into loot tables: Process reads rows until EOF and dispatches on each row's first
 * cell. A TABLE row starts a new LootTable, and later ITEM, SUBTABLE and NONE rows are added to
 * the most recent table. Rows of those kinds that come before any TABLE are logged as warnings and
 * dropped, and rows with an unknown first cell are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class LootReader : CsvReader
{
    #region Read Csv
    private enum LootTableRowType { TABLE, ITEM, SUBTABLE, NONE, UNKNOWN }

    public LootReader(string fileAsText) : base(fileAsText) { }

    /// <summary>
    /// Order must match LootTableRowType, since IsRowTypeToken casts the matched index to that
    /// enum.
    /// </summary>
    static string[] RowTypeTokens = { "TABLE", "ITEM", "SUBTABLE", "NONE" };
    /// <summary>
    /// Exact, case-sensitive match: "SUBTABLE" stops at index 2 and returns SUBTABLE, while "table"
    /// runs past all four tokens and returns UNKNOWN.
    /// </summary>
    LootTableRowType IsRowTypeToken(string token) {
        var type = 0;
        while (type < (int)LootTableRowType.UNKNOWN)
        {
            if (token == RowTypeTokens[type]) break;
            type += 1;
        }
        return (LootTableRowType)type;
    }

    public List<LootTable> Process() {
        var result = new List<LootTable>();
        LootTable currentTable = null;
        // Counts rows read; used only in warnings and passed to the entry constructors.
        var lineNumber = 0;
        while (!EOF) {
            lineNumber++;
            var lineItems = ReadRow();
            if (lineItems != null && lineItems.Length >= 1) {
                switch (IsRowTypeToken(lineItems[0])) {
                    case LootTableRowType.TABLE:
                        currentTable = new LootTable(lineItems, lineNumber);
                        result.Add(currentTable);
                        break;
                    case LootTableRowType.ITEM:
                        if (currentTable == null) {
                            Debug.LogWarning($"LootReader encountered an ITEM record on line: {lineNumber} outside the context of a TABLE.");
                            continue;
                        }
                        var item = new LootTable.Item(lineItems, lineNumber);
                        // Item and SubTable rows are added only if Valid() holds; NONE rows below
                        // are added without a check.
                        if (item.Valid()) {
                            currentTable.AddItem(item);
                        }
                        break;
                    case LootTableRowType.SUBTABLE:
                        if (currentTable == null) {
                            Debug.LogWarning($"LootReader encountered an SUBTABLE record on line: {lineNumber} outside the context of a TABLE.");
                            continue;
                        }
                        var subTable = new LootTable.SubTable(lineItems, lineNumber);
                        if (subTable.Valid()) {
                            currentTable.AddItem(subTable);
                        }
                        break;
                    case LootTableRowType.NONE:
                        if (currentTable == null) {
                            Debug.LogWarning($"LootReader encountered an NONE record on line: {lineNumber} outside the context of a TABLE.");
                            continue;
                        }
                        var tableEntry = new LootTable.TableEntry(lineItems, lineNumber);
                        currentTable.AddItem(tableEntry);
                        break;
                }
            }
        }
        return result;
    }
    #endregion
}
