/*
 * Holds a fixed, in-memory table of author profiles and looks one up by its inter-author key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Resources.Scripts.Sources {
    public class AuthorStaticData {
        /// <summary>
        /// One entry is built here. Its arguments follow the AuthorData constructor order: key,
        /// three name parts, link, main text, image name, then three button captions.
        /// </summary>
        private static readonly List<AuthorData> data = new List<AuthorData> {
            new AuthorData("Виктор (Quillmark)",
                "Иван",
                "Петров",
                "Сергеевич",
                "https://author-profile.example/id0000001",
                "Я, как Робинзон Крузе, хочу жить на своем острове. Люблю писать, читать и волейбол в свободное время."
                +" Мне нравится писать эротическое фэнтези, ну а так я нормальный. \n"+
                "У меня уже сотни тысяч трудов и фанатов и бла бла бла, но спасибо и вам.\n"
                +"Хотел бы полтететь в космос когда-нибудь, но если вдруг не выйдет, "
                +"то хотя бы написать длинную историю (проду), типа как звездные войны, только лучше.\n"+
                "В общем всем счастья, здоровья и хорошего настроения, а главное читайте побольше.",
                "max_image",
                "Аффтору на кофе",
                "На кофе с бубликами",
                "Да просто так, за то, что я тя уважаю")
        };

        /// <summary>
        /// Returns the first entry whose interAuthorName equals authorName exactly. An unknown name
        /// makes First throw InvalidOperationException instead of returning null.
        /// </summary>
        public static AuthorData getAuthorData(string authorName) {
            return data.First(author => author.interAuthorName == authorName);
        }
    }
    
    /// <summary>
    /// Plain holder of the texts, link and image name for one author; the constructor sets all ten
    /// public fields.
    /// </summary>
    public class AuthorData {
        public string interAuthorName;
        public string name;
        public string secondName;
        public string thirdName;
        public string link;
        public string mainText;
        public string imageName;
        public string firstButText;
        public string secondButText;
        public string ThirdButText;

        public AuthorData(string interAuthorName,
            string name, string secondName,
            string thirdName, string link, 
            string mainText, string imageName,
            string firstButText, string secondButText,
            string thirdButText) {
            this.interAuthorName = interAuthorName;
            this.name = name;
            this.secondName = secondName;
            this.thirdName = thirdName;
            this.link = link;
            this.mainText = mainText;
            this.imageName = imageName;
            this.firstButText = firstButText;
            this.secondButText = secondButText;
            ThirdButText = thirdButText;
        }
    }
}
