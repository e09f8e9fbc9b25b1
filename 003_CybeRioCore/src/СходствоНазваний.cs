using System.Text;

namespace CybeRio.Core;

/// <summary>Сходство названий для подсказки «это тот же?».</summary>
/// <remarks>Названия разбиваются на слова, шумовые слова (страна, город, формы
/// собственности, «магазин» и т. п.) отбрасываются, кириллица транслитерируется в латиницу,
/// а разночтения транслита сводятся к одному виду. Полученные ключи сравниваются
/// с допуском на несколько правок.</remarks>
public static class СходствоНазваний
{
   /// <summary>Шумовые слова, не влияющие на сходство названий.</summary>
   private static readonly HashSet<string> Шум = new()
   {
      "RUS","RU","RUSSIA","ROSSIYA","MOSCOW","MOSKVA","MSK","SPB","SANKTPETERBURG",
      "G","GOROD","UL","PR","SH","MM","TC","TRK","TRC","SUPERMARKET","MARKET","MAGAZIN","SHOP","STORE","OOO","IP","AO","ZAO","PAO","LLC",
      "РОССИЯ","МОСКВА","ГОРОД","УЛ","ПР","ТЦ","ТРК","МАГАЗИН","СУПЕРМАРКЕТ","ООО","ИП","АО","ЗАО","ПАО",
   };

   /// <summary>Транслитерация заглавных кириллических букв в латиницу.</summary>
   private static readonly (char Цел, string Ключ)[] Таблица =
   [
      ('А', "A"), ('Б', "B"), ('В', "V"), ('Г', "G"), ('Д', "D"), ('Е', "E"),
      ('Ж', "ZH"), ('З', "Z"), ('И', "I"), ('Й', "I"), ('К', "K"), ('Л', "L"),
      ('М', "M"), ('Н', "N"), ('О', "O"), ('П', "P"), ('Р', "R"), ('С', "S"),
      ('Т', "T"), ('У', "U"), ('Ф', "F"), ('Х', "H"), ('Ц', "C"), ('Ч', "CH"),
      ('Ш', "SH"), ('Щ', "SH"), ('Ъ', ""), ('Ы', "Y"), ('Ь', ""), ('Э', "E"),
      ('Ю', "U"), ('Я', "YA"),
   ];

   /// <summary>Перезаписи, сводящие разные начертания транслита к одному виду:
   /// «SCH→SH», «KH→H», «TS→C», «YU→U», «YO→E», «IY→I», «X→KS», «W→V», «Q→K», «J→I».</summary>
   private static readonly (string Из, string В)[] Разночтения =
   [
      ("SCH", "SH"), ("KH", "H"), ("TS", "C"), ("YU", "U"), ("YO", "E"), ("IY", "I"),
      ("X", "KS"), ("W", "V"), ("Q", "K"), ("J", "I"),
   ];

   /// <summary>Слова названия заглавными буквами, без шумовых слов; всё, что не буква,
   /// разделяет слова.</summary>
   public static IReadOnlyList<string> Слова(string название)
   {
      List<string> слова = [];
      var слово = new StringBuilder();
      void Добавить()
      {
         if (слово.Length == 0) return;
         string с = слово.ToString();
         // Noise is matched against whole words only.
         if (!Шум.Contains(с)) слова.Add(с);
         слово.Clear();
      }
      // Ё folds to Е, so ё and е spellings give the same words.
      string т = (название ?? string.Empty).ToUpperInvariant().Replace('Ё', 'Е');
      for (int и = 0; и < т.Length; и++)
      {
         char с = т[и];
         // Digits and punctuation only split words and are lost: "ООО Ромашка, ул. Садовая 5"
         // gives РОМАШКА and САДОВАЯ.
         if (char.IsLetter(с)) слово.Append(с);
         else { Добавить(); слово.Clear(); }
      }
      Добавить();
      return слова;
   }

   /// <summary>Ключ: слова склеены, кириллица транслитерирована в латиницу, а
   /// разночтения транслита сведены в один вид.</summary>
   public static string Ключ(string название)
   {
      StringBuilder б = new();
      foreach (string с in Слова(название))
         foreach (char ц in с)
         {
            // A miss returns the default tuple with '\0', so comparing Цел tells a hit from a
            // miss; Latin letters pass through unchanged.
            var пара = Таблица.FirstOrDefault(т => т.Цел == ц);
            б.Append(пара.Цел == ц ? пара.Ключ : ц.ToString());
         }
      string ключ = б.ToString();
      // Rewrites run in list order over the glued key, so they can span word boundaries; "Цветок"
      // and "TSVETOK" both become CVETOK.
      foreach ((string из, string в) in Разночтения) ключ = ключ.Replace(из, в);
      return ключ;
   }

   /// <summary>Два названия похожи, когда их ключи совпадают или отличаются лишь несколькими правками.
   /// Ключи короче четырёх букв должны совпадать точно; допуск — одна правка на шесть букв, не больше двух.</summary>
   public static bool Похожи(string одно, string другое)
   {
      string а = Ключ(одно), б = Ключ(другое);
      // Keys under four letters must match exactly; two empty keys never count as similar.
      if (а.Length < 4 || б.Length < 4) return а.Length > 0 && а == б;
      if (а == б) return true;
      // Lengths 4–5 give tolerance 0, 6–11 give 1, and 12 or more give 2.
      int допуск = Math.Min(2, Math.Min(а.Length, б.Length) / 6);
      // Edit distance is at least the length difference, so that cheap check goes first.
      return допуск > 0 && Math.Abs(а.Length - б.Length) <= допуск && Правок(а, б, допуск) <= допуск;
   }

   // Расстояние правок с ранним выходом, когда оно заведомо больше порога.
   private static int Правок(string а, string б, int порог)
   {
      int[] пред = new int[б.Length + 1], нынче = new int[б.Length + 1];
      for (int и = 0; и <= б.Length; и++) пред[и] = и;
      for (int и = 1; и <= а.Length; и++)
      {
         нынче[0] = и;
         int ход = нынче[0];
         for (int к = 1; к <= б.Length; к++)
         {
            int следствие = а[и - 1] == б[к - 1] ? 0 : 1;
            нынче[к] = Math.Min(Math.Min(нынче[к - 1] + 1, пред[к] + 1), пред[к - 1] + следствие);
            ход = Math.Min(ход, нынче[к]);
         }
         // Row minima never decrease, so once the minimum passes the threshold the final distance
         // must too.
         if (ход > порог) return порог + 1;
         (пред, нынче) = (нынче, пред);
      }
      // After the last swap the final row sits in пред.
      return пред[б.Length];
   }
}
