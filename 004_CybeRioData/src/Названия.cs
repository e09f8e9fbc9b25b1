/*
 * Maps an article type to a Russian label; any value besides Расход and Доход yields "общая".
 */
using CybeRio.Core;


namespace CybeRio.Data;

public static class Названия
{
    public static string Тип(ТипСтатьи тип)
    {
        return тип switch {
            ТипСтатьи.Расход => "расхода",
            ТипСтатьи.Доход => "дохода",
            _ => "общая"
        };
    }
}
