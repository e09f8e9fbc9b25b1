/*
 * Builds the whole help book as one self-contained HTML page, either for the website or for the
 * offline file beside the program. Собрать walks Порядок to pull each section's card from
 * Путеводитель. It then writes a table of contents, a video gallery, section pages, questions
 * grouped by topic, a merged glossary and, optionally, the latest release blocks that БлокиВерсий
 * cuts from a history page, and appends the search script. Section anchors from Порядок serve both
 * as link targets and as element ids, and question anchors tie the section pages to the topic
 * list. Путь returns the file next to the program when it exists, or builds a local copy without
 * history in the temp folder.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Книга справки одним файлом, с поиском — для сайта и для файла «Справка.html» рядом с программой.
/// Собирается из тех же слов, что лежат в Путеводителе по разделам: разделы, вопросы по темам, словарь
/// и последние выпуски из истории версий.
/// </summary>
public static class КнигаСправки
{
    /// <summary>Имя файла справки рядом с программой.</summary>
    public const string ИмяФайла = "Справка.html";
    /// <summary>
    /// Base address joined directly with relative file names here and in БлокиВерсий, so it must
    /// keep its trailing slash; without it the local book's links to the site and the rewritten
    /// history links would run the last folder into the file name.
    /// </summary>
    private const string Сайт = "https://site.example/cyberio/";

    /// <summary>Сколько последних выпусков помнит книга справки: прежние живут на сайте.</summary>
    public const int ВерсийВКниге = 5;

    /// <summary>Порядок разделов в книге и их якоря.</summary>
    public static readonly (Раздел Раздел, string Якорь)[] Порядок =
    [
        (Раздел.Главная, "главная"),
        (Раздел.Реестр, "реестр"),
        (Раздел.Счета, "счета"),
        (Раздел.Статьи, "статьи"),
        (Раздел.Проекты, "проекты"),
        (Раздел.Справочники, "справочники"),
        (Раздел.Отчёты, "отчёты"),
        (Раздел.Бюджет, "бюджет"),
        (Раздел.Сценарии, "сценарии"),
        (Раздел.Календарь, "календарь"),
        (Раздел.Квартира, "квартира"),
        (Раздел.Сроки, "сроки"),
        (Раздел.Гараж, "гараж"),
        (Раздел.Питомцы, "питомцы"),
        (Раздел.Семья, "семья"),
        (Раздел.Глубина, "глубина"),
        (Раздел.Дело, "дело"),
    ];

    /// <summary>
    /// Extra head markup used only when дляСайта is true: a site analytics snippet with its
    /// noscript fallback, plus description, canonical and icon tags. Собрать splices it in front of
    /// the title tag of Шапка, so it lands inside head; the offline file never contains it.
    /// </summary>
    private const string ГоловаСайта = """
        <!-- Яндекс.Метрика: считает посещения страниц. Что собирает и как отказаться — данные.html -->
        <script type="text/javascript">
            (function(m,e,t,r,i,k,a){
                m[i]=m[i]||function(){(m[i].a=m[i].a||[]).push(arguments)};
                m[i].l=1*new Date();
                for (var j = 0; j < document.scripts.length; j++) {if (document.scripts[j].src === r) { return; }}
                k=e.createElement(t),a=e.getElementsByTagName(t)[0],k.async=1,k.src=r,a.parentNode.insertBefore(k,a)
            })(window, document,'script','https://mc.yandex.ru/metrika/tag.js?id=YANDEX_METRIKA_ID', 'ym');

            ym(YANDEX_METRIKA_ID, 'init', {ssr:true, webvisor:true, trackHash:true, clickmap:true, referrer: document.referrer, url: location.href, accurateTrackBounce:true, trackLinks:true});
        </script>
        <noscript><div><img src="https://mc.yandex.ru/watch/YANDEX_METRIKA_ID" style="position:absolute; left:-9999px;" alt="" /></div></noscript>
        <!-- /Яндекс.Метрика -->
        <meta name="description" content="Вся справка программы «Домашние финансы» на одной странице, с поиском: разделы программы, вопросы и ответы по темам, словарь и история версий.">
        <link rel="canonical" href="https://site.example/cyberio/справка.html">
        <link rel="icon" href="favicon.ico">

        """;

    /// <summary>
    /// Page start shared by both variants: head, all CSS and the opening of the outer wrapper div,
    /// which the footer markup in Собрать closes. Colors come from custom properties that are
    /// redefined under the dark color scheme. The scroll-margin-top on sections, versions and
    /// details keeps a block reached by anchor from sliding under the sticky search bar. The
    /// .вспышка animation is what the script replays on a block after a search result is clicked.
    /// </summary>
    private const string Шапка = """
        <!doctype html>
        <html lang="ru">
        <head>
        <meta charset="utf-8">
        <meta name="viewport" content="width=device-width, initial-scale=1">
        <title>Домашние финансы — справка</title>
        <style>
          :root{
            --фон:#FBF9F4; --панель:#fff; --группа:#F2EEE5; --черта:#E2DBCE;
            --текст:#1C1A15; --тусклый:#645E52; --слабый:#8D8677;
            --акцент:#2C5F4F; --акцентФон:#E4EDE8;
          }
          @media (prefers-color-scheme: dark){
            :root{
              --фон:#1B1A17; --панель:#24231F; --группа:#2E2C27; --черта:#3A3832;
              --текст:#ECE8DF; --тусклый:#B5AE9F; --слабый:#8F887A;
              --акцент:#8CC7B0; --акцентФон:#2B3B35;
            }
            .итоги mark{background:#6B5A1E !important}
          }
          *{box-sizing:border-box}
          html,body{margin:0;padding:0}
          body{background:var(--фон);color:var(--текст);font:16px/1.55 Inter,"Segoe UI",system-ui,-apple-system,Roboto,Arial,sans-serif}
          a{color:var(--акцент)}
          .обёртка{max-width:900px;margin:0 auto;padding:0 24px 40px}
          header{padding:36px 0 8px}
          h1{font-size:28px;margin:0 0 6px;font-weight:650;letter-spacing:-.01em}
          h2.часть{font-size:24px;margin:36px 0 4px;font-weight:650}
          .лид{font-size:18px;color:var(--тусклый);max-width:760px;margin:10px 0 8px}
          .мелко{color:var(--слабый);font-size:13.5px}
          .поиск{position:sticky;top:0;z-index:2;background:var(--фон);padding:12px 0 8px;display:flex;gap:12px;align-items:center}
          .поиск input{flex:1;min-width:0;font:inherit;padding:10px 14px;border:1px solid var(--черта);border-radius:10px;background:var(--панель);color:var(--текст)}
          .поиск input:focus{outline:2px solid var(--акцентФон);border-color:var(--акцент)}
          #найдено{color:var(--слабый);font-size:14px;white-space:nowrap}
          .оглавление{background:var(--панель);border:1px solid var(--черта);border-radius:12px;padding:14px 20px;margin:12px 0}
          .оглавление .подпись{color:var(--слабый);font-size:13px;margin:8px 0 4px;text-transform:uppercase;letter-spacing:.04em}
          .оглавление a{display:inline-block;margin:4px 14px 4px 0;white-space:nowrap}
          .раздел,.версия{background:var(--панель);border:1px solid var(--черта);border-radius:12px;padding:18px 22px;margin:16px 0;box-shadow:0 2px 8px rgba(0,0,0,.05);scroll-margin-top:72px}
          .раздел h2,.версия h2{font-size:21px;margin:0 0 4px;font-weight:650}
          .раздел .зачем{color:var(--тусклый);margin:2px 0 10px;font-size:15px}
          .раздел ul,.версия ul{margin:8px 0 4px;padding-left:22px}
          .раздел li,.версия li{margin:6px 0}
          .раздел h3{font-size:12.5px;margin:14px 0 6px;font-weight:600;color:var(--слабый);letter-spacing:.04em;text-transform:uppercase}
          .начать,.главное{background:var(--акцентФон);border-radius:8px;padding:8px 12px;margin-top:12px;font-size:14.5px}
          .версия .дата{color:var(--слабый);font-size:14px;margin:0 0 10px}
          .слова{margin:6px 0 0;font-size:14px}
          .слова dt,.словарь dt{font-weight:600;display:inline}
          .слова dt::after,.словарь dt::after{content:" — "}
          .слова dd,.словарь dd{display:inline;margin:0;color:var(--тусклый)}
          .слова div{margin:4px 0}
          .словарь{margin:0;font-size:15px}
          .словарь div{margin:6px 0;padding:6px 0;border-top:1px solid var(--группа)}
          .словарь div:first-child{border-top:0}
          .где{font-size:13px;color:var(--слабый)}
          details{margin:4px 0;padding:6px 0;border-top:1px solid var(--группа);font-size:15px;scroll-margin-top:72px}
          details:first-of-type{border-top:0}
          summary{cursor:pointer;font-weight:600}
          details p{margin:6px 0 4px;color:var(--тусклый)}
          details[open]{background:linear-gradient(var(--акцентФон),var(--акцентФон)) left/3px 100% no-repeat;padding-left:12px}
          .итоги{margin:4px 0 16px}
          .итоги h3{font-size:12.5px;margin:18px 0 6px;font-weight:600;color:var(--слабый);letter-spacing:.04em;text-transform:uppercase}
          .находка{display:block;background:var(--панель);border:1px solid var(--черта);border-radius:10px;padding:10px 14px;margin:6px 0;
            text-decoration:none;color:var(--текст);cursor:pointer}
          .находка:hover,.находка:focus{border-color:var(--акцент);outline:none}
          .находка[hidden]{display:none}
          .находка b{display:block;font-weight:600;color:var(--акцент)}
          .находка span{display:block;color:var(--тусклый);font-size:14.5px;margin-top:2px}
          .находка .откуда{font-size:12.5px;color:var(--слабый);margin-top:4px}
          .итоги mark{background:#F6E3A8;color:inherit;border-radius:3px;padding:0 1px}
          .итоги .ещё{font:inherit;font-size:14px;background:none;border:0;color:var(--акцент);cursor:pointer;padding:4px 0;text-decoration:underline}
          .пусто{color:var(--тусклый)}
          .вспышка{animation:вспышка 2.4s ease-out}
          @keyframes вспышка{0%,40%{background-color:#F6E3A8}100%{background-color:transparent}}
          footer{margin-top:40px;padding-top:14px;border-top:1px solid var(--черта);color:var(--слабый);font-size:14px;display:flex;gap:18px;flex-wrap:wrap}
          @media (max-width:560px){ .обёртка{padding:0 16px 32px} .раздел,.версия{padding:14px 16px} .оглавление a{white-space:normal} }
          @media print{ .поиск,.оглавление{display:none} .раздел,.версия{box-shadow:none;break-inside:avoid} }
        </style>
        </head>
        <body>
        <div class="обёртка">

        """;

    /// <summary>
    /// Страница «Защита данных»: файл на диске, пароль, шифр и резервные копии — отдельным разделом книги
    /// вслед за разделами программы.
    /// </summary>
    public const string ЗащитаДанных = """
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

        """;

    /// <summary>Вся книга справки, целиком: оглавление, страницы по разделам, слова, вопросы и история.</summary>
    public static string Собрать(string версия, string? история, bool дляСайта = false)
    {
        // Список вопросов — из Путеводителя: каждый раздел приводит свои, и в книге они стоят по темам.
        var вопросы = Порядок
            .SelectMany(п => Путеводитель.Для(п.Item1).Вопросы
                .Select(в => (Путеводитель.Для(п.Item1).Название, в.Вопрос, в.Ответ, в.Тема, в.Якорь)))
            .ToList();
        // Найденный раздел без места в Порядке выпал бы из книги молча — лучше остановить сборку здесь.
        if (Путеводитель.ВсеВопросы().Count() != вопросы.Count)
            throw new InvalidOperationException("Не все вопросы справки попали в книгу: раздел не в порядке книги.");

        // With no history text the book has no release blocks, and both the history section and
        // its contents link are left out. History text that holds no version block makes
        // БлокиВерсий throw, which stops the whole build.
        var блоки = история is not null ? БлокиВерсий(история) : [];
        // Example: twelve blocks on the page give five here, and because twelve exceeds five the
        // history section also gets the link to the full history; exactly five blocks give no such
        // link.
        var последние = блоки.Take(ВерсийВКниге).ToList();   // порядок страницы — от последней к ранней

        // One builder collects the page in document order; all visible text taken from
        // Путеводитель goes through Экранировать, while anchors and fixed markup are written as
        // they are.
        var d = new StringBuilder();
        // Replace puts ГоловаСайта directly before the title tag, which occurs once in Шапка, so
        // the site variant gains the analytics and meta tags inside head while the offline variant
        // gets Шапка unchanged.
        d.Append(дляСайта ? Шапка.Replace("<title>", ГоловаСайта + "<title>") : Шапка);
        // The site header links to the neighbouring site pages and the PDF, and the offline header
        // points to the online copy and the local PDF; both show the escaped version string. The
        // site branch is a double-dollar raw string, so only double braces interpolate there.
        d.Append(дляСайта
            ? $$"""
              <header>
                <h1>Справка</h1>
                <p class="лид">Вся справка программы «Домашние финансы» на одной странице, с поиском: разделы, вопросы и ответы, словарь
                и история версий. Те же слова живут в самой программе — кнопка «Что здесь делать?» (F1) в каждом разделе, — а рядом
                с программой лежит файл «Справка.html»: та же справка без интернета.</p>
                <p><a href="index.html">← на страницу программы</a> · <a href="возможности.html">Возможности</a> · <a href="вопросы.html">Вопросы</a> · <a href="словарь.html">Словарь</a> · <a href="обучение.html">Обучение</a> · <a href="справка.pdf">Справка в PDF</a> — с закладками, для печати</p>
                <p class="мелко">Справка версии {{Экранировать(версия)}}.</p>
              </header>

              """
            : $"""
              <header>
                <h1>Домашние финансы — справка</h1>
                <p class="лид">Вся справка программы одним файлом — открывается без интернета. Те же слова живут в самой программе:
                кнопка «Что здесь делать?» (F1) в каждом разделе.</p>
                <p class="мелко">Версия {Экранировать(версия)}. Свежая справка приходит с каждым обновлением программы; она же — на сайте <a href="{Сайт}справка.html">site.example/cyberio</a>. Для печати рядом лежит <a href="Справка.pdf">«Справка.pdf»</a> — с закладками по разделам.</p>
              </header>

              """);

        // The search bar and the hidden results box stay outside #содержимое, because the script
        // hides #содержимое while a query is typed and shows results in #итоги instead. The div
        // opened here is closed by the first closing div of the footer markup.
        d.Append("""
          <div class="поиск">
            <input type="search" id="поиск" autocomplete="off" placeholder="Поиск по всей справке: например, «чек», «ctrl+d» или «остаток доллар»" aria-label="Поиск по справке">
            <span id="найдено"></span>
          </div>

          <!-- Пока в поиске что-то набрано, книга прячется, а под строкой — найденное короткими строками (ПО 14.10:
               «чтобы человек не мотал куда-то вниз»); щелчок по находке — к её месту в книге. -->
          <div class="итоги" id="итоги" hidden></div>

          <div id="содержимое">

          <nav class="оглавление" id="оглавление">
            <p class="подпись">Разделы программы</p>

          """);
        // Each table-of-contents link uses the same anchor that the section loop below sets as the
        // id of its block, so one new entry in Порядок yields both the link and its target.
        foreach (var (раздел, якорь) in Порядок)
            d.Append(
                $"  <a href=\"#{якорь}\">{Экранировать(Путеводитель.Для(раздел).Название)}</a>\n");
        // Fixed link to the id "данные" that ЗащитаДанных carries; the protection page is not part
        // of Порядок, so the loop above does not produce it.
        d.Append("  <a href=\"#данные\">Защита данных</a>\n");
        // These targets are the ids of the video, questions and glossary parts written further
        // down, which are written unconditionally.
        d.Append(
              "  <p class=\"подпись\">Ещё</p>\n  <a href=\"#ролики\">Ролики: как это делается</a>\n  <a href=\"#вопросы\">Вопросы по темам</a>\n  <a href=\"#словарь\">Словарь</a>\n");
        // Same condition as the history section below, so this link never points to a section that
        // was not written.
        if (последние.Count > 0)
            d.Append("  <a href=\"#история\">История версий</a>\n");
        d.Append("</nav>\n\n");

        // Ролики по всем разделам — отдельная часть «Ролики: как это делается», вслед за оглавлением.
        d.Append(
            $"<style>{КаталогРоликов.Стили}\n" +
            ".ролик__на-сайте{display:block;position:relative;color:inherit;text-decoration:none}.ролик__на-сайте img{display:block;width:100%;height:auto}.ролик__на-сайте span{position:absolute;left:50%;top:calc(50% - 22px);transform:translate(-50%,-50%);background:#2C5F4F;color:#fff;padding:9px 18px;border-radius:22px;font-weight:600;font-size:14px;box-shadow:0 4px 18px rgba(0,0,0,.25)}.ролик__на-сайте:hover span{background:#244d40}" +
            "\n.ролики{display:grid;grid-template-columns:repeat(auto-fill,minmax(380px,1fr));gap:16px}\n.ролики .ролик{margin:0}\n#ролики{scroll-margin-top:80px}</style>\n");
        // The id "ролики" is the table-of-contents target; the grid style above lays the embedded
        // videos out in columns at least 380 pixels wide.
        d.Append("<section class=\"часть\" id=\"ролики\">\n<h2 class=\"часть\">Ролики: как это делается</h2>\n");
        d.Append(
            "<p class=\"мелко\">Короткие ролики по главным делам: стартуют, когда видны, пауза — щелчком; внизу — перемотка, скорость и «во весь экран».</p>\n<div class=\"ролики\">\n");
        // The site always embeds each video with the "ролики/" prefix. The offline book embeds one
        // only when КаталогРоликов.ВУстановке accepts it, and otherwise writes the linked variant
        // from ВставкаСоСсылкой.
        foreach (var р in КаталогРоликов.Все)
            d.Append(дляСайта || КаталогРоликов.ВУстановке(р) ? КаталогРоликов.Вставка(р, дляСайта, "ролики/") : КаталогРоликов.ВставкаСоСсылкой(р));
        d.Append("</div>\n</section>\n\n");

        // The search script indexes paragraphs, list items, start tips and section words inside
        // "#разделы .раздел", so everything written into this part becomes searchable under its
        // section heading.
        d.Append("<section class=\"часть\" id=\"разделы\">\n<h2 class=\"часть\">Разделы программы</h2>\n\n");
        foreach (var (раздел, якорь) in Порядок)
        {
            // Путеводитель.Для gives the card for one section. Its Название, Зачем, Просто,
            // ЧтоДелать and СЧегоНачать are always written; the words and questions lists appear
            // only when non-empty.
            var карта = Путеводитель.Для(раздел);
            d.Append($"<div class=\"раздел блок\" id=\"{якорь}\">\n");
            d.Append($"  <h2>{Экранировать(карта.Название)}</h2>\n");
            d.Append($"  <p class=\"зачем\">{Экранировать(карта.Зачем)}</p>\n");
            d.Append($"  <p>{Экранировать(карта.Просто)}</p>\n");
            d.Append("  <h3>Что можно сделать</h3>\n  <ul>\n");
            foreach (var п in карта.ЧтоДелать) d.Append($"    <li>{Экранировать(п)}</li>\n");
            d.Append("  </ul>\n");
            if (карта.Слова.Length > 0)
            {
                d.Append("  <h3>Слова раздела</h3>\n  <dl class=\"слова\">\n");
                foreach (var (слово, смысл) in карта.Слова)
                    d.Append($"    <div><dt>{Экранировать(слово)}</dt><dd>{Экранировать(смысл)}</dd></div>\n");
                d.Append("  </dl>\n");
            }
            if (карта.Вопросы.Length > 0)
            {
                d.Append("  <h3>Частые вопросы</h3>\n  <ul class=\"вопросы\">\n");
                // Each question link targets the anchor of the same question's details element in
                // the topics part, so that anchor must be unique across the book; the script opens
                // the details when the address hash points at it.
                foreach (var (вопрос, _, _, якорьВопроса) in карта.Вопросы)
                    d.Append($"    <li><a href=\"#{якорьВопроса}\">{Экранировать(вопрос)}</a></li>\n");
                d.Append("  </ul>\n");
            }
            d.Append($"  <div class=\"начать\"><b>С чего начать:</b> {Экранировать(карта.СЧегоНачать)}</div>\n");
            d.Append("</div>\n\n");
        }
        // The protection page sits inside #разделы, so its class gains "блок" like the generated
        // section blocks, and the search script indexes it as one more section.
        d.Append(ЗащитаДанных.Replace("class=\"раздел\"", "class=\"раздел блок\""));
        d.Append("</section>\n\n");

        d.Append("<section class=\"часть\" id=\"вопросы\">\n<h2 class=\"часть\">Вопросы по темам</h2>\n\n");
        // Topics follow enum declaration order; a topic with no questions in any section gets no
        // heading at all.
        foreach (var тема in Enum.GetValues<ТемаВопроса>())
        {
            var темы = вопросы.Where(х => х.Тема == тема).ToList();
            if (темы.Count == 0) continue;
            d.Append($"<div class=\"раздел\">\n  <h2>{Экранировать(Путеводитель.Название(тема))}</h2>\n");
            // Each answer becomes a details element whose id is the question's anchor. The script
            // reads the topic h2 of the parent div as the result's origin line, and the closing
            // note names the section whose card supplied the question.
            foreach (var (раздел, вопрос, ответ, _, якорь) in темы)
                d.Append(
                    $"  <details class=\"блок\" id=\"{якорь}\"><summary>{Экранировать(вопрос)}</summary><p>{Экранировать(ответ)}</p>" +
                    $"<p class=\"где\">В программе — раздел «{Экранировать(раздел)}», кнопка «Что здесь делать?»</p></details>\n");
            d.Append("</div>\n\n");
        }
        d.Append("</section>\n\n");

        d.Append("<section class=\"часть\" id=\"словарь\">\n<h2 class=\"часть\">Словарь</h2>\n<div class=\"раздел\">\n<dl class=\"словарь\">\n");
        // Words of all sections are merged and sorted by the word, using a ru-RU comparer that
        // ignores case. OrderBy is stable, so a word defined by several sections appears once per
        // section in Порядок order: if Реестр and Счета both define it, the Реестр entry comes
        // first.
        var все = Порядок.SelectMany(п => Путеводитель.Для(п.Item1).Слова.Select(с => (с.Item1, с.Item2, Путеводитель.Для(п.Item1).Название)))
            .OrderBy(х => х.Item1, StringComparer.Create(new CultureInfo("ru-RU"), true)).ToList();
        // Each entry is one div inside the dl, which the script indexes as a single glossary
        // result. The dt becomes the title, and the dd, including the section note, becomes the
        // body.
        foreach (var (слово, смысл, раздел) in все)
            d.Append(
                $"  <div class=\"блок\"><dt>{Экранировать(слово)}</dt><dd>{Экранировать(смысл)} <span class=\"где\">· раздел «{Экранировать(раздел)}»</span></dd></div>\n");
        d.Append("</dl>\n</div>\n</section>\n\n");

        if (последние.Count > 0)
        {
            d.Append("<section class=\"часть\" id=\"история\">\n<h2 class=\"часть\">История версий</h2>\n\n");
            // Blocks are written in the order БлокиВерсий returned them, each with "блок" added to
            // its version class; the script indexes their list items and .главное boxes.
            foreach (var версия2 in последние) d.Append(версия2.Replace("class=\"версия\"", "class=\"версия блок\"")).Append("\n\n");
            // The full-history note appears only when some blocks were cut off. The site links to
            // its own page relatively, while the offline file links to the absolute address on the
            // site.
            if (блоки.Count > последние.Count)
                d.Append(ВсяИстория(дляСайта ? "история.html" : Сайт + "история.html")).Append("\n\n");
            d.Append("</section>\n\n");
        }

        // The leading closing div ends #содержимое, opened before the table of contents, and the
        // last one ends the outer wrapper opened in Шапка.
        d.Append(дляСайта
            ? """
              </div>

              <footer>
                <a href="index.html">Страница программы</a>
                <a href="возможности.html">Возможности</a>
                <a href="вопросы.html">Вопросы</a>
                <a href="приёмы.html">Приёмы</a>
                <a href="словарь.html">Словарь</a>
                <a href="история.html">История версий</a>
                <a href="данные.html">Данные и куки</a>
                <span>Вопросы и отклики: info@site.example</span>
              </footer>
              </div>

              """
            : $"""
              </div>

              <footer>
                <span>«Домашние финансы» {Экранировать(версия)}</span>
                <a href="{Сайт}">Страница программы</a>
                <span>Вопросы и отклики: info@site.example</span>
              </footer>
              </div>
              """);
        // The search script queries the page at the moment it runs, so it must come after all the
        // content it indexes; placed earlier it would find no elements.
        d.Append(Скрипт);
        d.Append("<script>" + КаталогРоликов.Сценарий + "</script>\n");
        d.Append("</body>\n</html>\n");
        return d.ToString();
    }

    /// <summary>
    /// The note always states ВерсийВКниге as the number of releases shown; адрес sets only the
    /// href, and the visible link text stays the same for both variants.
    /// </summary>
    public static string ВсяИстория(string адрес) =>
        $"<p class=\"вся-история\">Здесь — последние {ВерсийВКниге} выпусков. Вся история, с первой версии, — на сайте: " +
        $"<a href=\"{адрес}\">site.example/cyberio/история.html</a>.</p>";

    /// <summary>
    /// Блоки версий со страницы истории, по одному на выпуск, в порядке страницы. Относительные ссылки внутри
    /// блоков становятся полными адресами сайта.
    /// </summary>
    public static List<string> БлокиВерсий(string история)
    {
        // The fragment starts at the first version block and ends right before the footer. A page
        // with no version block, or with no footer after it, throws instead of returning an empty
        // list.
        var начало = история.IndexOf("<div class=\"версия\"", StringComparison.Ordinal);
        var конец = история.IndexOf("<footer", StringComparison.Ordinal);
        if (начало < 0 || конец < начало) throw new InvalidOperationException("На странице истории не нашлось блоков версий.");
        var фрагмент = история[начало..конец];
        // Only hrefs that do not start with http:, https:, '#' or mailto: are rewritten, so
        // in-page anchors and full addresses survive. For example, href="данные.html" becomes Сайт
        // followed by "данные.html".
        фрагмент = Regex.Replace(фрагмент, "href=\"(?!https?:|#|mailto:)([^\"]+)\"",
            _ => $"href=\"{Сайт}{_.Groups[1].Value}\"");          // относительные ссылки — полными адресами сайта
        // The lookahead split cuts before every version div without consuming it, so each piece
        // begins with its own block tag; trimming and dropping empty pieces removes the whitespace
        // between blocks.
        return Regex.Split(фрагмент, "(?=<div class=\"версия\")")
            .Select(б => б.Trim()).Where(б => б.Length > 0).ToList();
    }

    /// <summary>
    /// Путь к файлу справки: рядом с программой, а если его там нет — собранный заново во временной папке.
    /// </summary>
    public static string Путь(string версия)
    {
        // BaseDirectory is the program's own folder, so a shipped Справка.html is returned as is
        // and never rebuilt.
        var рядом = Path.Combine(AppContext.BaseDirectory, ИмяФайла);
        if (File.Exists(рядом)) return рядом;
        // Fallback: the book is rebuilt on every call that finds no shipped file, overwriting the
        // previous temp copy; CreateDirectory does nothing when the folder already exists.
        var папка = Path.Combine(Path.GetTempPath(), "Домашние финансы");
        Directory.CreateDirectory(папка);
        var временный = Path.Combine(папка, ИмяФайла);
        // Built with no history, so the temp copy has no history section. UTF8Encoding(false)
        // writes no byte order mark, since the page declares utf-8 itself.
        File.WriteAllText(временный, Собрать(версия, null), new UTF8Encoding(false));
        return временный;
    }

    /// <summary>
    /// The ampersand is replaced first so the entities added for angle brackets are not escaped
    /// again: "A&lt;B &amp; C" becomes "A&amp;lt;B &amp;amp; C".
    /// </summary>
    private static string Экранировать(string текст) =>
        текст.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

    /// <summary>
    /// The script builds its index once at load from the four parts, keeping for each entry its
    /// element and its normalized title plus body. A query matches an entry only when every typed
    /// word occurs in it as a substring, so "ост долл" finds text with "остаток" and "доллар".
    /// Highlighting adds +1 where a match starts and -1 where it ends, and a running sum above zero
    /// means inside a mark, so "ост" and "остаток" at the same spot merge into one mark. Each part
    /// shows eight results, with the rest behind a button. Reading offsetWidth between removing and
    /// re-adding the flash class restarts the animation on a repeated click.
    /// </summary>
    private const string Скрипт = """
        <script>
        // Поиск по всей книге. Найденное — не вся книга с подсвеченными кусками, а короткий список под строкой поиска: каждая
        // находка — одна мысль (строка «что можно сделать», вопрос, слово словаря, строка истории) с выделенными словами.
        // Все набранные слова — в находке, в любом порядке; ё = е. Щелчок — к её месту в книге. Ссылка на вопрос (#ctrl-d)
        // раскрывает ответ.
        (function () {
          var поле = document.getElementById('поиск'), найдено = document.getElementById('найдено'),
              итоги = document.getElementById('итоги'), содержимое = document.getElementById('содержимое');
          function норм(т) { return т.toLowerCase().replace(/ё/g, 'е'); }
          function текст(эл) { return эл ? (эл.textContent || '').replace(/\s+/g, ' ').trim() : ''; }

          // Находки по частям книги — в порядке пользы: ответы, слова, разделы, история.
          var части = [{ имя: 'Вопросы и ответы', все: [] }, { имя: 'Словарь', все: [] },
                       { имя: 'Разделы программы', все: [] }, { имя: 'История версий', все: [] }];
          function добавить(часть, эл, заголовок, тело, откуда) {
            часть.все.push({ эл: эл, заголовок: заголовок, тело: тело, откуда: откуда, ищем: норм(заголовок + ' ' + тело) });
          }
          document.querySelectorAll('#вопросы details').forEach(function (д) {
            добавить(части[0], д, текст(д.querySelector('summary')), текст(д.querySelector('p')), текст(д.parentNode.querySelector('h2')));
          });
          document.querySelectorAll('#словарь .словарь > div').forEach(function (с) {
            добавить(части[1], с, текст(с.querySelector('dt')), текст(с.querySelector('dd')), '');
          });
          document.querySelectorAll('#разделы .раздел').forEach(function (р) {
            var имя = текст(р.querySelector('h2'));
            р.querySelectorAll('p, li, .начать, dl.слова > div').forEach(function (к) {
              if (к.closest('ul.вопросы')) return;            // вопросы раздела — ссылки на ответы, найдутся среди ответов
              if (к.tagName === 'P' && к.closest('.начать')) return;
              добавить(части[2], к, имя, текст(к), '');
            });
          });
          document.querySelectorAll('#история .версия').forEach(function (в) {
            var имя = 'Версия ' + текст(в.querySelector('h2'));
            в.querySelectorAll('li, .главное').forEach(function (к) { добавить(части[3], к, имя, текст(к), ''); });
          });

          function экр(т) { return т.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;'); }
          // Выделить слова; норм() не меняет длину строки, поэтому места совпадений в нормальном виде — те же, что в исходном.
          function выделить(т, слова) {
            var н = норм(т), метки = new Array(т.length + 1).fill(0);
            слова.forEach(function (с) {
              for (var i = н.indexOf(с); i >= 0; i = н.indexOf(с, i + 1)) { метки[i]++; метки[i + с.length]--; }
            });
            var итог = '', глубина = 0, начало = 0;
            for (var i = 0; i <= т.length; i++) {
              var была = глубина > 0;
              if (i < т.length) глубина += метки[i];
              var стала = глубина > 0;
              if (была !== стала || i === т.length) {
                var кусок = экр(т.slice(начало, i));
                итог += была ? '<mark>' + кусок + '</mark>' : кусок;
                начало = i;
              }
            }
            return итог;
          }
          // Кусок вокруг первого совпадения — длинные строки не разворачиваются на пол-экрана.
          function отрывок(т, слова) {
            if (т.length <= 240) return т;
            var н = норм(т), где = т.length;
            слова.forEach(function (с) { var i = н.indexOf(с); if (i >= 0 && i < где) где = i; });
            if (где === т.length) return т.slice(0, 220) + '…';
            var с = Math.max(0, где - 80), п = Math.min(т.length, с + 230);
            return (с > 0 ? '…' : '') + т.slice(с, п) + (п < т.length ? '…' : '');
          }

          var ПОКАЗАТЬ = 8;
          function искать() {
            var слова = норм(поле.value).split(/\s+/).filter(function (с) { return с.length > 0; });
            if (слова.length === 0) {
              итоги.hidden = true; итоги.innerHTML = ''; содержимое.hidden = false; найдено.textContent = '';
              return;
            }
            var сколько = 0, html = '';
            части.forEach(function (ч, номер) {
              var свои = [];
              ч.все.forEach(function (х, н) { if (слова.every(function (с) { return х.ищем.indexOf(с) >= 0; })) свои.push(н); });
              if (свои.length === 0) return;
              сколько += свои.length;
              html += '<h3>' + экр(ч.имя) + ' · ' + свои.length + '</h3>';
              свои.forEach(function (н, i) {
                var х = ч.все[н];
                html += '<a class="находка" href="#" data-ч="' + номер + '" data-н="' + н + '"' + (i >= ПОКАЗАТЬ ? ' hidden' : '') + '>'
                      + '<b>' + выделить(х.заголовок, слова) + '</b>'
                      + (х.тело ? '<span>' + выделить(отрывок(х.тело, слова), слова) + '</span>' : '')
                      + (х.откуда ? '<span class="откуда">' + экр(х.откуда) + '</span>' : '') + '</a>';
              });
              if (свои.length > ПОКАЗАТЬ)
                html += '<button class="ещё" type="button">Показать все: ещё ' + (свои.length - ПОКАЗАТЬ) + '</button>';
            });
            итоги.innerHTML = сколько > 0 ? html
              : '<p class="пусто">Ничего не нашлось. Попробуйте другое слово или его начало — или напишите автору: info@site.example.</p>';
            итоги.hidden = false; содержимое.hidden = true;
            найдено.textContent = 'Найдено: ' + сколько;
          }

          // К месту в книге: поиск очищается, книга возвращается, находка мигает.
          function показать(эл) {
            поле.value = ''; искать();
            var д = эл.closest('details'); if (д) д.open = true;
            эл.scrollIntoView({ block: 'center' });
            эл.classList.remove('вспышка'); void эл.offsetWidth; эл.classList.add('вспышка');
          }
          итоги.addEventListener('click', function (е) {
            var ещё = е.target.closest('.ещё');
            if (ещё) {
              for (var с = ещё.previousElementSibling; с && с.classList.contains('находка'); с = с.previousElementSibling) с.hidden = false;
              ещё.remove();
              return;
            }
            var н = е.target.closest('.находка');
            if (!н) return;
            е.preventDefault();
            показать(части[+н.dataset.ч].все[+н.dataset.н].эл);
          });
          поле.addEventListener('keydown', function (е) {
            if (е.key === 'Escape') { поле.value = ''; искать(); }
            if (е.key === 'Enter') { var п = итоги.querySelector('.находка'); if (п) п.click(); }
          });

          function открытьПоАдресу() {
            var id = decodeURIComponent(location.hash.slice(1));
            var д = id && document.getElementById(id);
            if (!д) return;
            if (поле.value) { поле.value = ''; искать(); }
            if (д.tagName === 'DETAILS') д.open = true;
            д.scrollIntoView({ block: 'start' });
          }
          поле.addEventListener('input', искать);
          window.addEventListener('hashchange', открытьПоАдресу);
          открытьПоАдресу();
        })();
        </script>

        """;
}
