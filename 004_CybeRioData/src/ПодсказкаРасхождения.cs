using System;

namespace CybeRio.Data;

/// <summary>Подсказка к расхождению: текст, необязательная операция и подпись записи.</summary>
public sealed record ПодсказкаРасхождения(string Текст, Guid? ОперацияИд, string Метка = "");
