namespace CybeRio.Data.ИмпортВыписок;

public sealed partial class ЧитательWbPdf
{
    private sealed partial class Строчка
    {
        /// <summary>Строка операции: есть дата отражения и сумма разобралась.</summary>
        public bool Опорная => Отражение != null && Сумма != null;
    }
}
