/*
 * Declares an immutable record holding two Guid identifiers, a file name and string data.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен
{
    public static partial class СлужбаОбмена
    {
        /// <summary>
        /// Positional record, so equality compares all four values, not references.
        /// </summary>
        public sealed record ВложениеП(Guid Ид, Guid ОперацияИд, string ИмяФайла, string Данные);
    }
}
