using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.Utils;

namespace Assets.Resources.Scripts.Sources
{
    // сделал вывод об авторе и музыке по статическому классу, т.к. это мета, которая не сериализуется в данный момент, а проинициализована конкретным списком
    public class ScenarioStaticData
    {
        /// <summary>
        /// Every dictionary here is keyed by the same uppercase Russian scenario titles, which the
        /// default string comparer matches exactly and case-sensitively. A title added or renamed
        /// in one dictionary must change in all six, or the getters for the missing ones quietly
        /// return their fallbacks.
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
        /// A title missing here reads as unavailable, because isScenarioAvailable returns false on
        /// any failed lookup.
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
        /// Cost 0 is also what getCostOfScenario returns for an unknown title, so a missing entry
        /// cannot be told apart from a free scenario. Only one title has a nonzero cost here (350).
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
        /// Display credit per scenario. An unknown title shows the placeholder from getAuthor
        /// instead of an empty string.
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
        /// Image names per scenario. They match the music names entry for entry, but the two maps
        /// are read separately, so editing one does not change the other.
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
        /// Each description is a header of "name - value" lines joined by "\n", then a blank line,
        /// then a bold heading and the story text. The &lt;b&gt; tags are rich-text markup, so the
        /// text component showing this must render rich text or the tags appear literally.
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
                              "Вариативность выбора - <b>высокая</b>\n" +
                              "<b>Описание</b>:\n" +
                              "Вам предстоит бороться за выживание на неизвестном тропическом острове, куда вы попали из-за авиакатастрофы. " +
                              "Соберите снаряжение, соорудите лагерь, встретьте других выживших и разберитесь — что же там творится?"},
        };

        /// <summary>
        /// All getters share one pattern: a null or unknown title makes the dictionary indexer
        /// throw, the exception is caught and logged, and a fallback is returned, so none of them
        /// throws to the caller. Here the fallback is an empty string, and the log holds only the
        /// exception, not the title.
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
            return string.Empty;
        }
        /// <summary>
        /// The fallback is placeholder text rather than empty, so the credit line always shows
        /// something.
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
        /// Any lookup failure makes the scenario unavailable rather than available.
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
        /// A failed lookup returns 0, the same value as a free scenario.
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
        /// An empty string comes back for unknown titles, so callers get no header or story text.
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
        /// An empty string comes back for unknown titles, so callers must handle a missing image
        /// name.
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
    }
}
