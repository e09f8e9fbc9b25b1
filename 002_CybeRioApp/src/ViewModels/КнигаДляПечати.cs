/*
 * Builds one self-contained printable HTML help book as a string: a title page, a table of
 * contents, a page per program section, the same questions regrouped by topic, a merged glossary
 * and, when present, recent version history. Everything is appended in reading order to a single
 * StringBuilder that starts from the fixed head. Section cards come from Путеводитель, and order
 * and anchor codes come from КнигаСправки. The TOC and the body walk the same sequences and build
 * the same anchor ids, so each contents link lands on its heading.
 */
using System;
using System.Linq;
using System.Text;

namespace CybeRio.App.ViewModels;

/// <summary>Книга для печати: разделы, вопросы по темам, словарь и история версий.
/// Данные те же, что у справки в программе; здесь только обёртка под печать.</summary>
public static class КнигаДляПечати
{
    /// <summary>
    /// Print stylesheet for A4 pages with a page number at the bottom centre, suppressed on the
    /// first page. The title and contents blocks end with a page break and every h1 starts a new
    /// page, so each top-level part begins on its own sheet. The constant ends with body already
    /// opened, which the closing append at the end of Собрать matches.
    /// </summary>
    private const string Шапка = """
        <!doctype html>
        <html lang="ru">
        <head>
        <meta charset="utf-8">
        <title>Домашние финансы — справка</title>
        <style>
          @page{size:A4;margin:16mm 15mm 17mm 15mm;
            @bottom-center{content:counter(page);font:9pt "Segoe UI",Arial,sans-serif;color:#8D8677}}
          @page:first{@bottom-center{content:none}}
          *{box-sizing:border-box}
          html,body{margin:0;padding:0}
          body{color:#1C1A15;font:10.5pt/1.45 "Segoe UI",Inter,Arial,sans-serif;-webkit-print-color-adjust:exact;print-color-adjust:exact}
          a{color:#2C5F4F;text-decoration:none}
          p{margin:4pt 0;orphans:2;widows:2}
          .титул{padding-top:60mm;break-after:page}
          .титул .имя{font-size:30pt;font-weight:650;margin:0;color:#2C5F4F}
          .титул .что{font-size:22pt;margin:2pt 0 10pt}
          .титул .версия-книги{color:#645E52;font-size:12pt}
          .титул .лид{color:#645E52;font-size:11.5pt;max-width:150mm;margin-top:18pt}
          .оглавление{break-after:page}
          .оглавление .подпись{font-size:16pt;font-weight:650;margin:0 0 8pt}
          .оглавление ol{margin:2pt 0;padding-left:16pt}
          .оглавление > ol > li{margin:6pt 0;font-weight:600;font-size:11.5pt}
          .оглавление ol ol li{font-weight:400;font-size:10.5pt;margin:2pt 0}
          h1{font-size:20pt;font-weight:650;margin:0 0 10pt;color:#2C5F4F;break-before:page}
          h2{font-size:14pt;font-weight:650;margin:16pt 0 4pt;break-after:avoid;border-bottom:1px solid #E2DBCE;padding-bottom:2pt}
          h3{font-size:10.5pt;font-weight:650;margin:9pt 0 2pt;break-after:avoid}
          .зачем{color:#645E52;font-style:italic}
          .подзаг{font-size:8.5pt;font-weight:600;color:#8D8677;letter-spacing:.04em;text-transform:uppercase;margin:9pt 0 2pt;break-after:avoid}
          ul{margin:3pt 0;padding-left:16pt}
          li{margin:2pt 0;break-inside:avoid}
          .начать,.главное{background:#E4EDE8;border-radius:4pt;padding:5pt 8pt;margin:8pt 0;break-inside:avoid}
          .слова{margin:3pt 0;font-size:10pt}
          .слова div,.словарь div{margin:3pt 0;break-inside:avoid}
          dt{font-weight:600;display:inline}
          dt::after{content:" — "}
          dd{display:inline;margin:0;color:#3C3830}
          .где{font-size:8.5pt;color:#8D8677}
          .вопрос{break-inside:avoid;margin:0 0 6pt}
          .вопрос p{margin:2pt 0}
          .ссылки{font-size:10pt}
          .версия h2{border-bottom:1px solid #E2DBCE}
          .версия .дата{color:#8D8677;font-size:9.5pt;margin:0 0 4pt}
        </style>
        </head>
        <body>

        """;

    /// <summary>Книга по переданной истории сборок: HTML с титулом, оглавлением, разделами, вопросами и словарём.</summary>
    public static string Собрать(string версия, string история)
    {
        // A null history gives an empty collection rather than an error, so the book is still
        // built and simply has no history part.
        var блоки = история == null ? [] : КнигаСправки.БлокиВерсий(история);
        // Keeps the first five blocks in the order БлокиВерсий returns them. The full count in
        // блоки is compared with this later to decide whether a link to the whole history is
        // needed.
        var свежие = блоки.Take(5).ToList();
        var кн = new StringBuilder(Шапка);
        // The version text is escaped but the date comes from the local clock. The contents list
        // opened here stays unclosed and is finished by the appends that follow.
        кн.Append($"""
            <div class="титул">
              <p class="имя">Домашние финансы</p>
              <p class="что">Справка</p>
              <p class="версия-книги">Версия {Экранировать(версия)} · {DateTime.Today:dd.MM.yyyy}</p>
              <p class="лид">Разделы программы, вопросы и ответы по темам, словарь и история версий. В программе те же слова — кнопка
              «Что здесь делать?» (F1) в каждом разделе; свежая справка — на сайте fin-docs.example/cyberio, страница «Справка».</p>
            </div>

            <nav class="оглавление">
              <p class="подпись">Содержание</p>
              <ol>
                <li><a href="#разделы">Разделы программы</a>
                  <ol>

            """);
        // Each pair's код becomes both the link target here and the section id below, and both
        // loops read the same Порядок sequence. Contents and body therefore list sections in
        // identical order.
        foreach (var (раздел, код) in КнигаСправки.Порядок)
            кн.Append($"        <li><a href=\"#{код}\">{Экранировать(Путеводитель.Для(раздел).Название)}</a></li>\n");
        кн.Append("""
                    <li><a href="#данные">Защита данных</a></li>
                  </ol>
                </li>
                <li><a href="#вопросы">Вопросы по темам</a>
                  <ol>

            """);
        // Lists only topics with at least one question in Путеводитель.ВсеВопросы(). The anchor is
        // "тема-" plus the lower-cased enum name, built the same way as the topic section ids
        // further down.
        foreach (var тема in Enum.GetValues<ТемаВопроса>().Where(т =>
                     Путеводитель.ВсеВопросы().Any(в => в.Тема == т)))
            кн.Append($"        <li><a href=\"#тема-{тема.ToString().ToLowerInvariant()}\">{Экранировать(Путеводитель.Название(тема))}</a></li>\n");
        кн.Append("""
                  </ol>
                </li>
                <li><a href="#словарь">Словарь</a></li>

            """);
        // Same condition as the history part itself, so the entry never points at a missing
        // heading.
        if (свежие.Count > 0) кн.Append("    <li><a href=\"#история\">История версий</a></li>\n");
        кн.Append("""
              </ol>
            </nav>


            """);

        // Each section's texts go through Экранировать, which replaces & before < and >. A title
        // such as "A & B" becomes "A &amp; B" without the later replacements touching the entity
        // it just produced.
        кн.Append("<h1 id=\"разделы\">Разделы программы</h1>\n\n");
        foreach (var (раздел, код) in КнигаСправки.Порядок)
        {
            var к = Путеводитель.Для(раздел);
            кн.Append($"<section class=\"раздел\" id=\"{код}\">\n  <h2>{Экранировать(к.Название)}</h2>\n");
            кн.Append($"  <p class=\"зачем\">{Экранировать(к.Зачем)}</p>\n  <p>{Экранировать(к.Просто)}</p>\n");
            кн.Append("  <p class=\"подзаг\">Что можно сделать</p>\n  <ul>\n");
            foreach (var пункт in к.ЧтоДелать) кн.Append($"    <li>{Экранировать(пункт)}</li>\n");
            кн.Append("  </ul>\n");
            // Glossary and question sub-lists are written only when non-empty, so no bare
            // subheading appears. Each term is a dt/dd pair in a div, which the stylesheet shows
            // inline with a dash between them.
            if (к.Слова.Length > 0)
            {
                кн.Append("  <p class=\"подзаг\">Слова раздела</p>\n  <dl class=\"слова\">\n");
                foreach (var (слово, значение) in к.Слова)
                    кн.Append($"    <div><dt>{Экранировать(слово)}</dt><dd>{Экранировать(значение)}</dd></div>\n");
                кн.Append("  </dl>\n");
            }
            if (к.Вопросы.Length > 0)
            {
                кн.Append("  <p class=\"подзаг\">Частые вопросы</p>\n  <ul class=\"ссылки\">\n");
                // Of the four parts of each question only the text and its anchor are used here.
                // The link targets the question block in the topic part, which takes its id from
                // the same Якорь.
                foreach (var (вопрос, _, _, гиперссылка) in к.Вопросы)
                    кн.Append($"    <li><a href=\"#{гиперссылка}\">{Экранировать(вопрос)}</a></li>\n");
                кн.Append("  </ul>\n");
            }
            кн.Append($"  <p class=\"начать\"><b>С чего начать:</b> {Экранировать(к.СЧегоНачать)}</p>\n</section>\n\n");
        }
        // защита данных — отдельным блоком
        кн.Append("""
            <div class="раздел" id="данные">
              <h2>Защита данных</h2>
              <p class="зачем">Файл на вашем диске, без облаков и регистрации — и три уровня защиты на выбор.</p>
              <p>База — один файл «.дф» там, где вы его создали. Никуда ничего не отправляется; интернет программа трогает только по вашей кнопке — за курсами валют, проверкой обновлений и роликами справки («Ролики без интернета» в окне «Что здесь делать?»).</p>
              <h3>Что можно сделать</h3>
              <ul>
                <li>Спрятать итоги от посторонних глаз: глазок над капиталом — капитал, остатки и суммы закрываются точками «•••», записи остаются. Ещё одно нажатие — всё возвращается.</li>
                <li>Поставить пароль-замок: меню базы → «Пароль на базу…». Вход только по паролю; если он забудется — снимается с помощью разработчика по коду базы, записи не пострадают, а в базе останется отметка о сбросе.</li>
                <li>Зашифровать сам файл: галочка «Зашифровать сам файл» в том же диалоге. Без пароля базу не откроет никто и ничем — включая разработчика; сброса у шифра нет, об этом честно предупреждается. Резервные копии шифруются тем же паролем.</li>
                <li>Настроить резервные копии: они снимаются сами раз в день при открытии базы и перед необратимыми действиями; последние дни хранятся целиком, раньше — по одной на день; папку можно перенести на другой накопитель — окно «Проверить базу…».</li>
                <li>Различать базы с одного взгляда: «Картинка базы…» в меню базы — фото видно в списке баз и на кнопке базы; картинка хранится в самой базе и переезжает вместе с файлом.</li>
              </ul>
              <div class="начать"><b>С чего начать:</b> если базой пользуетесь только вы и дома — можно не защищать вовсе. Ноутбук ездит с вами — поставьте пароль-замок; в файле то, что не должно попасть в чужие руки, — включите шифр.</div>
            </div>

            """.ReplaceLineEndings("\n")
                  .Replace("<div class=\"раздел\" id=\"данные\">", "<section class=\"раздел\" id=\"данные\">")
                  .Replace("<h3>", "<p class=\"подзаг\">").Replace("</h3>", "</p>")
                  .Replace("<div class=\"начать\">", "<p class=\"начать\">")
                  .Replace("</div>\n</div>", "</p>\n</section>"));

        // The data-protection block just above is written as a literal with div and h3 tags. Its
        // Replace chain turns them into the section, подзаг and начать-paragraph form the loop
        // produces. Normalising line endings to \n first lets the final "</div>\n</div>" pattern
        // match whatever line endings the source had.
        кн.Append("\n<h1 id=\"вопросы\">Вопросы по темам</h1>\n\n");
        // Flattens every section's questions in Порядок order and carries the section title along
        // for the "where in the program" note.
        var все = КнигаСправки.Порядок.SelectMany(п => Путеводитель.Для(п.Раздел).Вопросы
            .Select(в => (Раздел: Путеводитель.Для(п.Раздел).Название, в.Вопрос, в.Ответ, в.Тема, Ссылка: в.Якорь))).ToList();
        // Topics follow enum declaration order, and a topic with no questions is skipped whole.
        // Within a topic, questions keep their section order, so two questions from the second
        // section follow any from the first.
        foreach (var тема in Enum.GetValues<ТемаВопроса>())
        {
            var темы = все.Where(х => х.Тема == тема).ToList();
            if (темы.Count == 0) continue;
            кн.Append($"<section class=\"тема\" id=\"тема-{тема.ToString().ToLowerInvariant()}\">\n  <h2>{Экранировать(Путеводитель.Название(тема))}</h2>\n");
            foreach (var х in темы)
                кн.Append($"  <div class=\"вопрос\" id=\"{х.Ссылка}\"><h3>{Экранировать(х.Вопрос)}</h3><p>{Экранировать(х.Ответ)}</p>"
                    + $"<p class=\"где\">В программе — раздел «{Экранировать(х.Раздел)}», кнопка «Что здесь делать?»</p></div>\n");
            кн.Append("</section>\n\n");
        }

        // The glossary merges all sections' words and sorts them with a Russian-culture comparer
        // that ignores case. A word defined in two sections stays as two entries, each labelled
        // with its own section. Because OrderBy is stable, such duplicates keep section order.
        кн.Append("<h1 id=\"словарь\">Словарь</h1>\n<dl class=\"словарь\">\n");
        var словарь = КнигаСправки.Порядок.SelectMany(п => Путеводитель.Для(п.Раздел).Слова
            .Select(х => (х.Слово, х.Значение, Раздел: Путеводитель.Для(п.Раздел).Название)))
            .OrderBy(х => х.Слово, StringComparer.Create(new System.Globalization.CultureInfo("ru-RU"), true)).ToList();
        foreach (var (слово, значение, раздел) in словарь)
            кн.Append($"  <div><dt>{Экранировать(слово)}</dt><dd>{Экранировать(значение)} <span class=\"где\">· раздел «{Экранировать(раздел)}»</span></dd></div>\n");
        кн.Append("</dl>\n\n");

        // Version blocks are appended as they are, without escaping. With eight blocks, five are
        // printed followed by the full-history link. With three, all are printed and there is no
        // link. With none, the heading is omitted.
        if (свежие.Count > 0)
        {
            кн.Append("<h1 id=\"история\">История версий</h1>\n\n");
            foreach (var блок in свежие) кн.Append(блок).Append("\n\n");
            if (блоки.Count > свежие.Count)
                кн.Append(КнигаСправки.ВсяИстория("https://fin-docs.example/cyberio/история.html")).Append("\n\n");
        }

        // Closes the body opened at the end of Шапка, completing the document.
        кн.Append("</body>\n</html>\n");
        return кн.ToString();
    }

    /// <summary>Экранирование текста для HTML.</summary>
    private static string Экранировать(string текст) =>
        текст.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
