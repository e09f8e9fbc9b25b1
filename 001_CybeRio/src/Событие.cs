/*
 * Collects what happened during one move as public fields that other code fills in and reads; it
 * has no logic of its own.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>Событие одного хода.</summary>
public sealed class Событие
{
    public int Dx, Dy;
    public bool Сдвинулись;
    public List<int> Упёрлись = [];
    public List<int> Прошли = [];
    /// <summary>
    /// Null when no lock value is set; otherwise pairs a Клуб string with an integer Мера.
    /// </summary>
    public (string Клуб, int Мера)? Замок;
    public List<Предмет> Утонули = [];
    public List<Предмет> Погибли = [];
    public bool Затор;
    public bool Ждать;
    public bool НиктоНеЯ;
    public List<string> Новые = [];
    public List<string> Пропавшие = [];
    public List<Следствие> Следствия = [];
    public List<(int Фигура, string Было, string Следы)> Превращения = [];
    public List<int> Скользнули = [];
    public bool Победа;
    public bool Начало;
}
