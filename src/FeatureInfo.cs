namespace DorraRo
{
    // Класс хранение данных об объекте
    public class FeatureInfo
    {
        /// <summary>
        /// The numeric values are not used as icon indices. Icons are chosen in FeatureTreeView.
        /// </summary>
        public enum enFeatureState
        {
            fsInstall = 0,
            fsRemove = 1
        }

        private enFeatureState m_FeatureState;

        #region Public Methods and Operators

        // Флаг, является ли данный объект группой или нет
        public bool IsGroup
        {
            get;
            set;
        }

        // Обязатиельный для установки элемента или нет?
        public bool Required
        {
            get;
            set;
        }

        // Начальное состояние объекта по умолчанию
        public bool InitialState
        {
            get;
            set;
        }

        // Код продукта, для которого вызывается установка элемента
        public string ProductCode
        {
            get;
            set;
        }

        // Индекс продукта для объединения с кодом продукта
        public int ProductIndex
        {
            get;
            set;
        }

        // Идентификатор объекта в базе инсталлятора
        public string FeatureID
        {
            get;
            set;
        }

        // Заголовок объекта
        public string FeatureTitle
        {
            get;
            set;
        }

        // Описание объекта
        public string FeatureDescription
        {
            get;
            set;
        }

        // Поле устанволенной папки для объекта
        public string FeatureDir
        {
            get;
            set;
        }

        // Поле дополнительной информации об объекте
        public string AdditionalInfo
        {
            get;
            set;
        }

        // Состояние объекта в базе данных
        // не влияет на состояние в дереве,  но
        // при старте устанволенные объекты отмечаются
        public enFeatureState FeatureState
        {
            get
            {
                return this.m_FeatureState;
            }

            set
            {
                // Required is checked only when the state is written. Setting Required to true
                // afterwards leaves an earlier fsRemove in place. Set Required before
                // FeatureState.
                if (this.Required)
                {
                    // Оюязательный к установке объект может иметь
                    // только одно состояние
                    this.m_FeatureState = enFeatureState.fsInstall;
                }
                else
                {
                    this.m_FeatureState = value;
                }
            }
        }

        // Индекс объекта в дереве продуктов при рекурсивном поиске
        // элемента по коду продукта и идентификатору объекта
        public int ProductTreeIndex
        {
            get;
            set;
        }

        // Возможность изменять состояние объекта разрешено или нет
        public bool AllowChange
        {
            get;
            set;
        }

        #endregion

        // Конструкторы
        public FeatureInfo()
        {
            // FeatureState is assigned while Required is still false, so the assignment always
            // takes effect.
            this.FeatureState = enFeatureState.fsInstall;
            this.Required = false;
        }

        public FeatureInfo(string ID, string Title, string Description,
            string Dir, enFeatureState state, string ProdCode)
        {
            FeatureID = ID;
            FeatureTitle = Title;
            FeatureDescription = Description;
            FeatureDir = Dir;
            ProductCode = ProdCode;
            AllowChange = true;

            // Required has just been set to false, so the else branch always runs and the given
            // state is stored unchanged.
            this.Required = false;

            if (this.Required)
            {
                this.FeatureState = enFeatureState.fsInstall;
            }
            else
            {
                this.FeatureState = state;
            }
        }

        /// <summary>
        /// This constructor does not set Required, so it keeps its default of false. FeatureTitle
        /// stays null, and AddFeature then creates a node with empty text.
        /// </summary>
        public FeatureInfo(string ID, string ProdCode)
        {
            this.FeatureID = ID;
            this.ProductCode = ProdCode;
            this.AllowChange = true;
            this.FeatureState = enFeatureState.fsInstall;
        }
    }
}
