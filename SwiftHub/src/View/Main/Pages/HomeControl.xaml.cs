/*
 * Home page control whose data context is a HomePageData object filled with fixed, hard-coded
 * content at construction. The sealed classes below are plain property bags: HomePageData holds
 * greeting and heading text, one featured item, one continue item, a list of recommended apps and
 * a list of news items, and the XAML binds to these properties. Nothing here loads content from
 * elsewhere or updates it later, so changing what the page shows means editing CreateMockData.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace SwiftHub.View.Main.Pages
{
    public partial class HomeControl : UserControl
    {
        public HomeControl()
        {
            InitializeComponent();
            // Setting DataContext once makes every binding in the page resolve against this
            // object; none of these classes raise change notifications, so later edits to its
            // properties would not reach the UI.
            DataContext = CreateMockData();
        }

        /// <summary>
        /// Builds the whole page in one object initializer: four recommended apps and three news
        /// items, with every icon, image and background URL left null and a one-character
        /// FallbackIcon on each item.
        /// </summary>
        private HomePageData CreateMockData()
        {
            return new HomePageData
            {
                Greeting = "Добрый вечер",
                Title = "Что нового в Kairo",
                Subtitle = "Приложения, обновления и последние новости SwiftlyLink.",
                Featured = new HomeFeaturedItem
                {
                    Id = "kumo",
                    Badge = "РЕКОМЕНДУЕМ",
                    Title = "Kumo",
                    Description = "Быстрый браузер экосистемы SwiftlyLink. Ваши данные, расширения и сервисы всегда рядом.",
                    IconUrl = null,
                    BackgroundImageUrl = null,
                    FallbackIcon = "K",
                    ActionText = "Подробнее"
                },
                ContinueItem = new HomeContinueItem
                {
                    Id = "kumo",
                    Title = "Kumo",
                    Description = "Последний запуск сегодня",
                    IconUrl = null,
                    FallbackIcon = "K",
                    ActionText = "Открыть"
                },
                Recommended = new List<HomeApplicationItem>
                {
                    new HomeApplicationItem
                    {
                        // Ids are free strings and repeat across sections: the same value is used
                        // for the featured item, the continue item and this first app.
                        Id = "kumo",
                        Title = "Kumo",
                        Category = "Браузер",
                        Status = "Установлено",
                        ImageUrl = null,
                        FallbackIcon = "K"
                    },
                    new HomeApplicationItem
                    {
                        Id = "koe",
                        Title = "Koe",
                        Category = "Общение",
                        Status = "Доступно",
                        ImageUrl = null,
                        FallbackIcon = "K"
                    },
                    new HomeApplicationItem
                    {
                        Id = "kairo",
                        Title = "Kairo",
                        Category = "Launcher",
                        Status = "Установлено",
                        ImageUrl = null,
                        FallbackIcon = "K"
                    },
                    new HomeApplicationItem
                    {
                        Id = "app-4",
                        Title = "Скоро",
                        Category = "SwiftlyLink",
                        Status = "В разработке",
                        ImageUrl = null,
                        FallbackIcon = "+"
                    }
                },
                News = new List<HomeNewsItem>
                {
                    new HomeNewsItem
                    {
                        // News ids are integers, unlike the string ids of the other item kinds,
                        // and PublishedAt is ready-made display text, so nothing orders or parses
                        // news by date.
                        Id = 1,
                        Category = "KAIRO",
                        Title = "Kairo получает новый интерфейс",
                        Description = "Мы переработали основные элементы лаунчера, навигацию и страницы приложений.",
                        PublishedAt = "28 октября 2026",
                        ImageUrl = null,
                        FallbackIcon = "K"
                    },
                    new HomeNewsItem
                    {
                        Id = 2,
                        Category = "SWIFTLYLINK",
                        Title = "Экосистема SwiftlyLink продолжает развиваться",
                        Description = "Kairo становится единым местом для установки, обновления и запуска приложений.",
                        PublishedAt = "24 октября 2026",
                        ImageUrl = null,
                        FallbackIcon = "S"
                    },
                    new HomeNewsItem
                    {
                        Id = 3,
                        Category = "KUMO",
                        Title = "Обновление Kumo",
                        Description = "Новая версия браузера получила улучшения производительности и стабильности.",
                        PublishedAt = "19 октября 2026",
                        ImageUrl = null,
                        FallbackIcon = "K"
                    }
                }
            };
        }
    }

    /// <summary>
    /// Root object for the page's bindings; both lists are plain List instances, so adding or
    /// removing items after binding does not notify the UI.
    /// </summary>
    public sealed class HomePageData
    {
        public string Greeting { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }

        public HomeFeaturedItem Featured { get; set; }
        public HomeContinueItem ContinueItem { get; set; }

        public List<HomeApplicationItem> Recommended { get; set; }
        public List<HomeNewsItem> News { get; set; }
    }

    /// <summary>
    /// Featured entry with a badge label, an action caption and two optional images, an icon and a
    /// background.
    /// </summary>
    public sealed class HomeFeaturedItem
    {
        public string Id { get; set; }
        public string Badge { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string BackgroundImageUrl { get; set; }
        public string FallbackIcon { get; set; }
        public string ActionText { get; set; }
    }

    /// <summary>
    /// Single entry with a title, description, optional icon and action caption; unlike the
    /// featured item it has no badge or background image.
    /// </summary>
    public sealed class HomeContinueItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string FallbackIcon { get; set; }
        public string ActionText { get; set; }
    }

    /// <summary>
    /// Recommended app card; Category and Status are display strings, so nothing here ties Status
    /// to whether an app is actually installed.
    /// </summary>
    public sealed class HomeApplicationItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Status { get; set; }
        public string ImageUrl { get; set; }
        public string FallbackIcon { get; set; }
    }

    /// <summary>
    /// News card; only Id is numeric, every other field is text shown as given.
    /// </summary>
    public sealed class HomeNewsItem
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PublishedAt { get; set; }
        public string ImageUrl { get; set; }
        public string FallbackIcon { get; set; }
    }
}
