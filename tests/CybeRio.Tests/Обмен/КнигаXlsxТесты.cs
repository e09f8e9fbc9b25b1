/*
 * Writes an xlsx workbook with a formatted sheet and a pivot table to memory, reads the cells back
 * through `ЧтениеXlsx`, and checks that the pivot parts exist in the zip. A theory checks how
 * zero-based column and row numbers become A1-style addresses.
 */
using System.IO.Compression;
using CybeRio.Data.Выгрузка;
using Xunit;

namespace CybeRio.Tests.Обмен;

public class КнигаXlsxТесты
{
    [Fact]
    public void Книга_читается_обратно_а_сводная_ложится_своими_частями()
    {
        var книга = new КнигаXlsx();
        книга.ДобавитьЛист("Счета").Ширина(1, 30).Закрепить(1)
            .Строка(true, "Счёт", "Остаток", "Дата", "Показание")
            .Строка("Касса & сейф", 1234.5m, new DateOnly(2026, 3, 1), new ЧислоXlsx(305.123m));
        var сводная = new СводнаяXlsx();
        сводная.Поля.Add(new("Статья", true, ["Еда", "Кино"]));
        сводная.Поля.Add(new("Сумма", false, [100m, 50m]));
        сводная.Строки.Add(0);
        сводная.Значения.Add(1);
        книга.ДобавитьСводную(сводная);
        var поток = new MemoryStream();
        книга.Сохранить(поток);

        // Rewinds the stream before it is read back.
        поток.Position = 0;
        var строки = ЧтениеXlsx.Прочитать(поток, "Счета");
        // Cells come back as text: the date is the spreadsheet serial 46082, and numbers use a dot
        // separator.
        Assert.Equal(["Касса & сейф", "1234.5", "46082", "305.123"], строки[1].Ячейки);
        Assert.Equal(new DateOnly(2026, 3, 1), ЧтениеXlsx.Дата(строки[1][2]));
        // The pivot's source sheet "Данные" has the field names as its first row.
        Assert.Equal(["Статья", "Сумма"], ЧтениеXlsx.Прочитать(поток, "Данные")[0].Ячейки);
        using var архив = new ZipArchive(поток);
        Assert.NotNull(архив.GetEntry("xl/pivotTables/pivotTable1.xml"));
        Assert.NotNull(архив.GetEntry("xl/pivotCache/pivotCacheRecords1.xml"));
    }

    /// <summary>
    /// Both indexes are zero-based: 25 gives Z, 26 gives AA, 701 gives ZZ and 702 gives AAA, and
    /// row 9 becomes 10.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "A1")]
    [InlineData(25, 9, "Z10")]
    [InlineData(26, 1, "AA2")]
    [InlineData(701, 0, "ZZ1")]
    [InlineData(702, 0, "AAA1")]
    public void Адрес_ячейки(int колонка, int строка, string адрес) => Assert.Equal(адрес, КнигаXlsx.Лист.Адрес(колонка, строка));
}
