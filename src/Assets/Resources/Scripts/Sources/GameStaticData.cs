/*
 * Holds the built-in story catalog as static readonly tables set at type initialization; nothing
 * in this code changes them afterward. Several dictionaries keyed by story title hold each story's
 * music, availability, cost, author, image, description, genre, warning text and finished flag.
 * GAME_DATA lists the stories with their quests. Each title getter indexes one table and, on a
 * missing key, logs through SimpleLogger and returns its own default rather than throwing. Quest
 * getters search the quests of every story by quest name. getGameStaticDataCopy hands out
 * per-stage copies of the story list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.Utils;

namespace Assets.Resources.Scripts.Sources
{
    // сделал вывод об авторе и музыке по статическому классу, т.к. это мета, которая не сериализуется в данный момент, а проинициализована конкретным списком
    public class GameStaticData
    {
        /// <summary>
        /// Maps a title to a music resource name for getMusic; each key has the same value as in
        /// SCENARIO_IMAGE. Keys must match ScenarioData.name exactly, because the default string
        /// comparer is ordinal and case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> SCENARIO_MUSIC = new Dictionary<string, string>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", "wild_west"},
            {"ПЛАНЕТА АНУНАК", "planet_anunak"},
            {"ПИРАТЫ И КОРСАРЫ", "pirates"},
            {"ОСАДА ЗАМКА", "castle_siege"},
            {"УСМЕШКА ДЖОКЕРА", "joker_smile"},
            {"ПРАВО НА ПОБЕГ", "jail_run"},
            {"ПО ТУ СТОРОНУ ЗАКОНА", "zakon"},
            {"НА КРАЮ СВЕТА", "na_krayu_sveta"},
        };
        /// <summary>
        /// Read by isScenarioAvailable. Every listed title is true, so a false result currently
        /// comes only from a title absent here.
        /// </summary>
        private static readonly Dictionary<string, bool> SCENARIO_CURRENT_VERSION_AVAILABILTY = new Dictionary<string, bool>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", true},
            {"ПЛАНЕТА АНУНАК", true},
            {"ПИРАТЫ И КОРСАРЫ", true},
            {"ОСАДА ЗАМКА", true},
            {"УСМЕШКА ДЖОКЕРА", true},
            {"ПРАВО НА ПОБЕГ", true},
            {"ПО ТУ СТОРОНУ ЗАКОНА", true},
            {"НА КРАЮ СВЕТА", true},
        };
        /// <summary>
        /// Read by getCostOfScenario. Only "ПОСЛЕДНИЙ КОНФЕДЕРАТ" is nonzero, at 350. A title
        /// absent here also reads as 0, so the returned value alone cannot tell a free story from a
        /// missing entry.
        /// </summary>
        private static readonly Dictionary<string, int> SCENARIO_COST = new Dictionary<string, int>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", 350},
            {"ПЛАНЕТА АНУНАК", 0},
            {"ПИРАТЫ И КОРСАРЫ", 0},
            {"ОСАДА ЗАМКА", 0},
            {"УСМЕШКА ДЖОКЕРА", 0},
            {"ПРАВО НА ПОБЕГ", 0},
            {"ПО ТУ СТОРОНУ ЗАКОНА", 0},
            {"НА КРАЮ СВЕТА", 0},
        };
        /// <summary>
        /// Author text per title, returned as is by getAuthor.
        /// </summary>
        private static readonly Dictionary<string, string> SCENARIO_AUTHOR = new Dictionary<string, string>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", "Виктор (Север)"},
            {"ПЛАНЕТА АНУНАК", "Виктор (Север)"},
            {"ПИРАТЫ И КОРСАРЫ", "Олег (stormrider)"},
            {"ОСАДА ЗАМКА", "Виктор (Север)"},
            {"УСМЕШКА ДЖОКЕРА", "Марина (Lira_Fox)"},
            {"ПРАВО НА ПОБЕГ", "Паша Орлов"},
            {"ПО ТУ СТОРОНУ ЗАКОНА", "Паша Орлов"},
            {"НА КРАЮ СВЕТА", "Олег (stormrider)"},
        };

        /// <summary>
        /// Image resource name per title, read by getScearionImage.
        /// </summary>
        private static readonly Dictionary<string, string> SCENARIO_IMAGE = new Dictionary<string, string>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", "wild_west"},
            {"ПЛАНЕТА АНУНАК", "planet_anunak"},
            {"ПИРАТЫ И КОРСАРЫ", "pirates"},
            {"ОСАДА ЗАМКА", "castle_siege"},
            {"УСМЕШКА ДЖОКЕРА", "joker_smile"},
            {"ПРАВО НА ПОБЕГ", "jail_run"},
            {"ПО ТУ СТОРОНУ ЗАКОНА", "zakon"},
            {"НА КРАЮ СВЕТА", "na_krayu_sveta"},
        };

        /// <summary>
        /// Description per title, returned by getScearionDescription. The strings contain bold tags
        /// and newline characters, so whatever displays them must render rich text. The quest, item
        /// and ending counts are typed into the text and are not computed from GAME_DATA, so
        /// editing quests does not change them.
        /// </summary>
        private static readonly Dictionary<string, string> SCENARIO_DESCRIPTION = new Dictionary<string, string>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", "Жанр - <b>приключения, вестерн</b>\n" +
                                     "Количество Квестов - 6\n" +
                                     "Количество Предметов - 47\n" +
                                     "Успешных Концовок - 17\n" +
                                     "Проигрышных Концовок - 51\n" +
                                     "Сложность - <b>высокая</b>\n" +
                                     "Протяженность - <b>очень длинная</b>\n" +
                                     "Вариативность выбора - <b>средняя</b>\n\n" +
                                     "<b>Описание</b>:\n" +
                                     "США 1860-е годы. После подписания генералом Ли капитуляции ваша война закончилась. " +
                                     "Вы воевали на стороне конфедератов в отряде кавалеристов капитана Крамера. " +
                                     "После войны отряды войск конфедератов сдавали свое оружие и возвращались по домам. " +
                                     "Это был горький конец борьбы за независимость южных штатов. " +
                                     "Какое-то время вы пытались найти работу в Канзасе, но вскоре пришли к решению поискать лучшей судьбы на Западе - в штатах Нью-Мексики и Аризоны."},
            {"ПЛАНЕТА АНУНАК", "Жанр - <b>фантастика, будущее</b>\n" +
                               "Количество Квестов - 5\n" +
                               "Количество Предметов - 19\n" +
                               "Успешных Концовок - 6\n" +
                               "Проигрышных Концовок - 13\n" +
                               "Сложность - <b>низкая</b>\n" +
                               "Протяженность - <b>короткая</b>\n" +
                               "Вариативность выбора - <b>средняя</b>\n\n" +
                               "<b>Описание</b>:\n" +
                               "Вы лейтенант космической пехоты - Ирвин. Ваш корабль находится на орбите планеты Анунак. " +
                               "Недавно на этой планете потерпел крушение пассажирский шатл с дипломатом на борту. " +
                               "Ваша задача найти и спасти эту важную персону."},
            {"ПИРАТЫ И КОРСАРЫ", "Жанр - <b>приключения</b>\n" +
                                 "Количество Квестов - 5\n" +
                                 "Количество Предметов - 17\n" +
                                 "Успешных Концовок - 5\n" +
                                 "Проигрышных Концовок - 27\n" +
                                 "Сложность - <b>средняя</b>\n" +
                                 "Протяженность - <b>средняя</b>\n" +
                                 "Вариативность выбора - <b>средняя</b>\n\n" +
                                 "<b>Описание</b>:\n" +
                                 "Единственный сын и последняя надежда родителей. " +
                                 "Королевская Академия - ваш шанс выйти в люди. " +
                                 "Но для начала мичману предстоит сдать выпускные экзамены на звание офицера."},
            {"ОСАДА ЗАМКА", "Жанр - <b>исторический, средневековье</b>\n" +
                            "Количество Квестов - 4\n" +
                            "Количество Предметов - 11\n" +
                            "Успешных Концовок - 10\n" +
                            "Проигрышных Концовок - 9\n" +
                            "Сложность - <b>низкая</b>\n" +
                            "Протяженность - <b>средняя</b>\n" +
                            "Вариативность выбора - <b>низкая</b>\n\n" +
                            "<b>Описание</b>:\n" +
                            "Вы мелкопоместный дворянин и служите у графа сэра Мэрдока. " +
                            "Вам поручено управлять небольшим замком Блэкстоун. " +
                            "Замок находится на северной границе графства.\n\n" +
                            "Вокруг простираются обширные дремучие леса, в которых граф Мэрдок со своей дочерью и гостями часто любит поохотиться на оленей и другую живность.\n" +
                            "В последнее время отношения графа со своим могущественным северным соседом бароном Мак Гордоном заметно ухудшились. " +
                            "Поговаривают, что барон хотел взять в жены дочь сэра Мэрдока, но тот отказал ему. " +
                            "Другие утверждают, что виною всему была сама дочь графа Элизабет, которая была своенравна и остра на слово. " +
                            "Она позволила себе несколько колких и злых шуточек в адрес барона.\n" +
                            "Мак Городон затаил на графа Мэрдока обиду.\n\n" +
                            "С тех пор на доселе мирной границе все чаще стали случатся нападения банд головорезов барона. " +
                            "Они вытаптывали посевы, угоняли скот, жгли и грабили крестьянские дворы.\n" +
                            "Граф Мэрдок пытался уладить отношения с бароном, но все его попытки ни к чему не привели.\n\n" +
                            "В это лето граф Мэрдок как всегда приехал в замок Блэкстоун вместе со своей дочерью и монахом братом Франциском. " +
                            "Однако вскоре сэр Мэрдок получил тревожное письмо и вынужден был срочно уехать, оставив на ваше попечение свою дочь Элизабет и ее служанку Марию.\n" +
                            "Буквально через два дня в замок прискакал ваш егерь Торнвил и сообщил, что со стороны северной границы движется огромное войско барона Мак Гордона.\n\n" +
                            "Это война! У вас небольшой гарнизон, но есть надежда отсидеться в замке и дождаться помощи от сэра Мэрдока."},
            {"УСМЕШКА ДЖОКЕРА", "Жанр - <b>артхаус, мистика, ужасы</b>\n" +
                                "Количество Квестов - 4\n" +
                                "Количество Предметов - 17\n" +
                                "Успешных Концовок - 6\n" +
                                "Проигрышных Концовок - 23\n" +
                                "Сложность - <b>средняя</b>\n" +
                                "Протяженность - <b>средняя</b>\n" +
                                "Вариативность выбора - <b>очень низкая</b>\n\n" +
                                "<b>Описание</b>:\n" +
                                "Многим людям хотя бы раз в жизни снились кошмары, такое бывало с каждым. " +
                                "С вами же судьба поступила иначе. " +
                                "Один эпизод  не давал покоя, и, к сожалению, он не являлся сном. " +
                                "Люди часто рассказывали о своем детстве с наивным трепетом в груди. " +
                                "Но ваши  воспоминания не были столь безоблачными.\n\n" +
                                "Вы научились жить со страшным кошмаром, надеясь, что когда-нибудь все закончится. " +
                                "Вы пытались найти ответы  в прошлом."},
            {"ПРАВО НА ПОБЕГ", "Жанр - <b>приключения, настоящее</b>\n" +
                               "Количество Квестов - 4\n" +
                               "Количество Предметов - 14\n" +
                               "Успешных Концовок - 6\n" +
                               "Проигрышных Концовок - 42\n" +
                               "Сложность - <b>средняя</b>\n" +
                               "Протяженность - <b>средняя</b>\n" +
                               "Вариативность выбора - <b>средняя</b>\n\n" +
                               "<b>Описание</b>:\n" +
                               "Ты удачный бизнесмен, который попадает в тюрьму за то, что согласился присмотреть за сумкой в аэропорту. " +
                               "Статья 228 - особо крупная партия наркотиков. " +
                               "Приговор, суд и долгий срок. " +
                               "Во время этапирования в колонию строгого режима ты решаешься на побег...\n\n" +
                               "Впереди ждет много испытаний и проверок на прочность. " +
                               "На что способен человек, когда терять уже нечего? " +
                               "На что пойдешь ты, чтобы докопаться до правды..."},
            {"ПО ТУ СТОРОНУ ЗАКОНА", "Жанр - <b>триллер, ужасы, настоящее</b>\n" +
                                     "Количество Квестов - 4\n" +
                                     "Количество Предметов - 5\n" +
                                     "Успешных Концовок - 5\n" +
                                     "Проигрышных Концовок - 38\n" +
                                     "Сложность - <b>высокая</b>\n" +
                                     "Протяженность - <b>средняя</b>\n" +
                                     "Вариативность выбора - <b>средняя</b>\n\n" +
                                     "<b>Описание</b>:\n" +
                                     "Ты просыпаешься в темном подвале... холод, наручники...\n" +
                                     "Какого черта? Ты прикован к батарее... паника, страх...\n" +
                                     "Что происходит? Чей-то голос.\n" +
                                     "От услышанного у тебя побежали мурашки...\n" +
                                     "Ты не можешь этого сделать. Это ломает сознание. Дрожь...\n" +
                                     "!!! Психологический триллер !!!\n" +
                                     "Не рекомендуется людям с неустойчивой и чувствительной психикой."},
            {"НА КРАЮ СВЕТА", "Жанр - <b>приключения, настоящее</b>\n" +
                              "Количество Квестов - 5\n" +
                              "Количество Предметов - 12\n" +
                              "Успешных Концовок - 7\n" +
                              "Проигрышных Концовок - 10\n" +
                              "Сложность - <b>низкая</b>\n" +
                              "Протяженность - <b>короткая</b>\n" +
                              "Вариативность выбора - <b>высокая</b>\n\n" +
                              "<b>Описание</b>:\n" +
                              "Вам предстоит бороться за выживание на неизвестном тропическом острове, куда вы попали из-за авиакатастрофы. " +
                              "Соберите снаряжение, соорудите лагерь, встретьте других выживших и разберитесь — что же там творится?"},
        };

        /// <summary>
        /// The stories of each stage in the order they are shown, each with its quests in the order
        /// they are played; quest names are unique over all stories.
        /// </summary>
        private static readonly List<ScenarioData> GAME_DATA = new List<ScenarioData>
        {
            new ScenarioData("ПОСЛЕДНИЙ КОНФЕДЕРАТ", ScenarioStageEnum.PRODUCTION,
                new QuestData("Дорога на Запад", 2, "Вы покидаете Канзас и отправляетесь на Запад с последними деньгами в кармане."),
                new QuestData("Салун в Санта-Фе", 3, "Шумный салун, карточный стол и незнакомец, который знает ваше имя.", share: true),
                new QuestData("Дилижанс", 3, "Дилижанс везет золото компании, и не только вы знаете об этом.", share: true),
                new QuestData("Земля апачей", 4, "Дорога лежит через земли апачей, а проводник исчез ночью.", share: true),
                new QuestData("Золотая жила", 4, "Старый старатель оставил вам карту и долги.", share: true),
                new QuestData("Последний выстрел", 5, "Капитан Крамер жив, и у него к вам старый счет.")),
            new ScenarioData("ПЛАНЕТА АНУНАК", ScenarioStageEnum.PRODUCTION,
                new QuestData("Орбита", 2, "Корабль на орбите Анунака. Нужно найти место крушения шатла и спуститься к нему.", share: true),
                new QuestData("Место крушения", 3, "Обломки шатла дымятся посреди джунглей, дипломата среди них нет.", share: true),
                new QuestData("Джунгли Анунака", 3, "Следы ведут в джунгли, где живое все, даже трава."),
                new QuestData("Подземный город", 4, "Под джунглями прячется город, который старше людей."),
                new QuestData("Эвакуация", 5, "Дипломат найден. Осталось вернуться на корабль живыми.")),
            new ScenarioData("ПИРАТЫ И КОРСАРЫ", ScenarioStageEnum.PRODUCTION,
                new QuestData("Выпускной экзамен", 1, "Экзамен на звание офицера: навигация, устав и немного везения."),
                new QuestData("Первое плавание", 2, "Ваш первый корабль, первая команда и первый шторм.", share: true),
                new QuestData("Абордаж", 3, "Пиратский бриг идет наперерез. Драться или бежать?", share: true),
                new QuestData("Остров сокровищ", 4, "Карта из капитанской каюты ведет к безымянному острову.", share: true),
                new QuestData("Корсарский патент", 5, "Губернатор предлагает патент корсара. Цена - ваша честь."),
                new QuestData("Возвращение домой", 5, "Родной порт ждет героя. Или пирата?", stage: QuestStageEnum.IN_PREPARATION)),
            new ScenarioData("ОСАДА ЗАМКА", ScenarioStageEnum.PRODUCTION,
                new QuestData("Тревожная весть", 1, "Егерь Торнвил принес весть: войско барона идет к замку."),
                new QuestData("Подготовка к осаде", 2, "Стены, запасы, люди. Времени хватит не на все.", share: true),
                new QuestData("Штурм", 3, "Барон Мак Гордон начинает штурм на рассвете."),
                new QuestData("Вылазка", 4, "Помощь не придет, пока кто-то не прорвется к сэру Мэрдоку.")),
            new ScenarioData("УСМЕШКА ДЖОКЕРА", ScenarioStageEnum.PRODUCTION,
                new QuestData("Старый цирк", 2, "Заброшенный цирк на окраине, где все началось."),
                new QuestData("Кошмар", 3, "Сон повторяется каждую ночь, и с каждой ночью он ближе."),
                new QuestData("Письмо из прошлого", 3, "Письмо без обратного адреса, написанное вашим детским почерком.", share: true),
                new QuestData("Маска", 4, "Пора посмотреть в лицо тому, кто улыбается из темноты.")),
            new ScenarioData("ПРАВО НА ПОБЕГ", ScenarioStageEnum.PRODUCTION,
                new QuestData("Этап", 2, "Автозак, наручники и один шанс на сотню."),
                new QuestData("Побег", 3, "Лес, собаки и конвой по следу.", share: true),
                new QuestData("Погоня", 3, "Город, в котором вас ищет каждый патруль.", share: true),
                new QuestData("Правда", 4, "Тот, кто подбросил сумку, знал, что делает.")),
            new ScenarioData("ПО ТУ СТОРОНУ ЗАКОНА", ScenarioStageEnum.PRODUCTION,
                new QuestData("Подвал", 3, "Темный подвал, холод и наручники на запястье."),
                new QuestData("Игра в Кошки-Мышки", 4, "Голос из динамика предлагает сыграть."),
                new QuestData("Голос", 4, "Вы знаете этот голос. Но откуда?"),
                new QuestData("Выход", 5, "Дверь открыта. Это и есть самое страшное.")),
            new ScenarioData("НА КРАЮ СВЕТА", ScenarioStageEnum.PRODUCTION,
                new QuestData("Авиакатастрофа", 1, "Самолет падает в океан у неизвестного острова.", share: true),
                new QuestData("Лагерь", 2, "Нужны вода, огонь и крыша над головой.", share: true),
                new QuestData("Выжившие", 2, "Вы не одни на острове.", share: true),
                new QuestData("Тайна острова", 3, "Ночью в джунглях горят огни, которых не должно быть.", share: true),
                new QuestData("Сигнальный костер", 3, "Корабль на горизонте. Успеть бы разжечь костер.", share: true),
                new QuestData("Потерянный рай", 4, "Остров не хочет вас отпускать."),
                new QuestData("Кира в тот день (Бонус)", 3, "Тот же день глазами Киры.", price: 50)),
        };

        /// <summary>
        /// Genres in the order the story picker shows them, with the title of each.
        /// </summary>
        public static readonly Dictionary<ScenarioGenreEnum, string> SCENARIO_GENRE = new Dictionary<ScenarioGenreEnum, string>
        {
            {ScenarioGenreEnum.ADVENTURE, "Приключения"},
            {ScenarioGenreEnum.FANTASY, "Фантастика"},
            {ScenarioGenreEnum.HISTORY, "История"},
            {ScenarioGenreEnum.HORROR, "Мистика и ужасы"},
        };

        /// <summary>
        /// Genre per title, read by getGenre. Every value used here is also a key of
        /// SCENARIO_GENRE, which getGenreText needs in order to find a title for it.
        /// </summary>
        private static readonly Dictionary<string, ScenarioGenreEnum> SCENARIO_GENRE_OF_SCENARIO = new Dictionary<string, ScenarioGenreEnum>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", ScenarioGenreEnum.ADVENTURE},
            {"ПЛАНЕТА АНУНАК", ScenarioGenreEnum.FANTASY},
            {"ПИРАТЫ И КОРСАРЫ", ScenarioGenreEnum.ADVENTURE},
            {"ОСАДА ЗАМКА", ScenarioGenreEnum.HISTORY},
            {"УСМЕШКА ДЖОКЕРА", ScenarioGenreEnum.HORROR},
            {"ПРАВО НА ПОБЕГ", ScenarioGenreEnum.ADVENTURE},
            {"ПО ТУ СТОРОНУ ЗАКОНА", ScenarioGenreEnum.HORROR},
            {"НА КРАЮ СВЕТА", ScenarioGenreEnum.ADVENTURE},
        };

        /// <summary>
        /// Stories that warn before they open; the warning must be accepted to play them.
        /// </summary>
        private static readonly Dictionary<string, string> SCENARIO_SPECIAL_MESSAGE = new Dictionary<string, string>
        {
            {"ПО ТУ СТОРОНУ ЗАКОНА", "Эта история содержит сцены насилия и не рекомендуется людям младше 18 лет, а также людям с неустойчивой и чувствительной психикой. Вы хотите продолжить?"},
        };

        /// <summary>
        /// Stories that are still being written show a "to be continued" entry after their quests.
        /// </summary>
        private static readonly Dictionary<string, bool> SCENARIO_FINISHED = new Dictionary<string, bool>
        {
            {"ПОСЛЕДНИЙ КОНФЕДЕРАТ", true},
            {"ПЛАНЕТА АНУНАК", true},
            {"ПИРАТЫ И КОРСАРЫ", false},
            {"ОСАДА ЗАМКА", true},
            {"УСМЕШКА ДЖОКЕРА", true},
            {"ПРАВО НА ПОБЕГ", true},
            {"ПО ТУ СТОРОНУ ЗАКОНА", true},
            {"НА КРАЮ СВЕТА", true},
        };

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown title and ArgumentNullException
        /// for null. The catch turns either into a log entry and an empty result. Unlike the other
        /// getters, it logs only the exception and not the title.
        /// </summary>
        public static string getMusic(string scenario)
        {
            try
            {
                return SCENARIO_MUSIC[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error(exc);
            }
            // Reached only after a failed lookup has been logged.
            return string.Empty;
        }
        /// <summary>
        /// Same lookup-and-fallback pattern as getMusic, but the fallback is a fixed placeholder
        /// text instead of an empty string, so a display always has something to show.
        /// </summary>
        public static string getAuthor(string scenario)
        {
            try
            {
                return SCENARIO_AUTHOR[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting author for: " + scenario, exc);
            }
            return "(Не определен)";
        }

        /// <summary>
        /// A missing or null title is logged and reported as unavailable, so a story absent from
        /// SCENARIO_CURRENT_VERSION_AVAILABILTY is treated as not playable instead of failing the
        /// caller.
        /// </summary>
        public static bool isScenarioAvailable(string scenario)
        {
            try
            {
                return SCENARIO_CURRENT_VERSION_AVAILABILTY[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting available flag for: " + scenario, exc);
            }
            return false;
        }

        /// <summary>
        /// Example: "ПОСЛЕДНИЙ КОНФЕДЕРАТ" gives 350 and "ПЛАНЕТА АНУНАК" gives 0. An unknown title
        /// is logged and also gives 0.
        /// </summary>
        public static int getCostOfScenario(string scenario)
        {
            try
            {
                return SCENARIO_COST[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting cost for: " + scenario, exc);
            }
            return 0;
        }

        /// <summary>
        /// An unknown or null title is logged and gives an empty description.
        /// </summary>
        public static string getScearionDescription(string scenario)
        {
            try
            {
                return SCENARIO_DESCRIPTION[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting description for: " + scenario, exc);
            }
            return string.Empty;
        }
        /// <summary>
        /// An unknown or null title is logged and gives an empty image name, which the caller
        /// receives in place of a resource name.
        /// </summary>
        public static string getScearionImage(string scenario)
        {
            try
            {
                return SCENARIO_IMAGE[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting image for: " + scenario, exc);
            }
            return string.Empty;
        }

        /// <summary>
        /// A fresh copy of the stories of the stage, so callers may change the list.
        /// </summary>
        public static LinkedList<ScenarioData> getGameStaticDataCopy(ScenarioStageEnum stage)
        {
            // The filter keeps GAME_DATA order and gives an empty list for a stage with no
            // stories. Each ScenarioData is rebuilt through its params constructor, so every copy
            // gets its own quests list. The QuestData objects are the same instances as in
            // GAME_DATA, but all their fields are readonly.
            return new LinkedList<ScenarioData>(GAME_DATA.Where(scenario => scenario.stage == stage)
                .Select(scenario => new ScenarioData(scenario.name, scenario.stage, scenario.quests.ToArray())));
        }

        /// <summary>
        /// An unknown or null title is logged and placed under ADVENTURE, so it is grouped with the
        /// adventure stories instead of being dropped.
        /// </summary>
        public static ScenarioGenreEnum getGenre(string scenario)
        {
            try
            {
                return SCENARIO_GENRE_OF_SCENARIO[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting genre for: " + scenario, exc);
            }
            return ScenarioGenreEnum.ADVENTURE;
        }

        /// <summary>
        /// There is no try block here. A genre missing from SCENARIO_GENRE throws
        /// KeyNotFoundException to the caller, unlike the title getters, which log and fall back.
        /// </summary>
        public static string getGenreText(ScenarioGenreEnum genre)
        {
            return SCENARIO_GENRE[genre];
        }

        /// <summary>
        /// True exactly when SCENARIO_SPECIAL_MESSAGE has an entry for the title; at present only
        /// "ПО ТУ СТОРОНУ ЗАКОНА" has one. Absence is the normal case, so nothing is logged, but a
        /// null title throws ArgumentNullException because there is no catch.
        /// </summary>
        public static bool isAgeRestricted(string scenario)
        {
            return SCENARIO_SPECIAL_MESSAGE.ContainsKey(scenario);
        }

        public static string getScenarioSpecialMessage(string scenario)
        {
            string message;
            // TryGetValue avoids an exception and a log entry for the usual title with no warning,
            // which gives an empty string. A null title still throws.
            return SCENARIO_SPECIAL_MESSAGE.TryGetValue(scenario, out message) ? message : string.Empty;
        }

        /// <summary>
        /// "ПИРАТЫ И КОРСАРЫ" is the only title marked unfinished. An unknown or null title is
        /// logged and also reads as unfinished.
        /// </summary>
        public static bool isScenarioFinished(string scenario)
        {
            try
            {
                return SCENARIO_FINISHED[scenario];
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error getting finished flag for: " + scenario, exc);
            }
            return false;
        }

        /// <summary>
        /// The quest's data by name; an unknown name logs the error and gives a free quest of
        /// difficulty 1 with no description.
        /// </summary>
        private static QuestData getQuestData(string quest)
        {
            // Flattens the quests of every story, whatever its ScenarioStageEnum or
            // QuestStageEnum, in GAME_DATA order, and takes the first ordinal name match. Every
            // call is a linear search over all quests, and each public quest getter below repeats
            // it.
            var questData = GAME_DATA.SelectMany(scenario => scenario.quests).FirstOrDefault(data => data.name == quest);
            // A null result means no story has a quest with that exact name.
            if (questData == null)
            {
                SimpleLogger.Error("Error getting quest data for: " + quest);
                // Builds a new object on each call that keeps the requested name. The constructor
                // defaults give it share false and stage RELEASED.
                return new QuestData(quest, 1, string.Empty);
            }
            return questData;
        }

        /// <summary>
        /// Example: "Последний выстрел" gives 5. An unknown name gives 1, after the log entry made
        /// in getQuestData.
        /// </summary>
        public static int getQuestDifficulty(string quest)
        {
            return getQuestData(quest).difficulty;
        }

        /// <summary>
        /// An unknown name is logged in getQuestData and gives an empty description.
        /// </summary>
        public static string getQuestDescription(string quest)
        {
            return getQuestData(quest).description;
        }

        /// <summary>
        /// Example: "Кира в тот день (Бонус)" gives 50. Every other quest omits the price argument
        /// and gives 0, which is also what an unknown name gives.
        /// </summary>
        public static int getQuestPrice(string quest)
        {
            return getQuestData(quest).price;
        }

        /// <summary>
        /// True only for quests built with share: true. For example, "Салун в Санта-Фе" gives true,
        /// while "Дорога на Запад" and any unknown name give false.
        /// </summary>
        public static bool isQuestShareItems(string quest)
        {
            return getQuestData(quest).share;
        }

        /// <summary>
        /// A story entry: name is the key used in the title tables above, and stage is what
        /// getGameStaticDataCopy filters on.
        /// </summary>
        public class ScenarioData
        {
            public readonly string name;
            public readonly ScenarioStageEnum stage;
            /// <summary>
            /// The field is readonly, but the list it holds can be changed; getGameStaticDataCopy
            /// gives each copy a separate list so changes stay out of GAME_DATA.
            /// </summary>
            public readonly List<QuestData> quests;

            public ScenarioData(string name, ScenarioStageEnum stage, params QuestData[] quests)
            {
                this.name = name;
                this.stage = stage;
                // Copies the params array into a new list, so the list does not share storage with
                // the caller's array.
                this.quests = new List<QuestData>(quests);
            }
        }

        /// <summary>
        /// One quest entry. All fields are readonly strings, ints, a bool and an enum, so an
        /// instance shared between GAME_DATA and its copies cannot be changed through either.
        /// </summary>
        public class QuestData
        {
            public readonly string name;
            public readonly int difficulty;
            public readonly string description;
            /// <summary>
            /// Defaults to 0, the value the quest getters report for a quest with no price.
            /// </summary>
            public readonly int price;
            /// <summary>
            /// Defaults to false; isQuestShareItems reports it.
            /// </summary>
            public readonly bool share;
            /// <summary>
            /// Defaults to RELEASED. "Возвращение домой" is the only quest built as IN_PREPARATION,
            /// and getQuestData still finds it by name.
            /// </summary>
            public readonly QuestStageEnum stage;

            /// <summary>
            /// The optional parameters let GAME_DATA pass only what differs from the defaults, by
            /// name, as in share: true or price: 50.
            /// </summary>
            public QuestData(string name, int difficulty, string description, int price = 0, bool share = false,
                QuestStageEnum stage = QuestStageEnum.RELEASED)
            {
                this.name = name;
                this.difficulty = difficulty;
                this.description = description;
                this.price = price;
                this.share = share;
                this.stage = stage;
            }
        }
    }
}
