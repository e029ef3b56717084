using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenriLia.BrareDex.Controls

{
    /// <summary>
    /// Carries no data; handlers identify the panel through the sender argument.
    /// </summary>
    public class evClickPanelClickEventArgs : System.EventArgs
    {
    } // evClickPanelClickEventArgs

    /// <summary>
    /// Панель с текстовой меткой и возможностью выравнивания текста в ячейке
    /// </summary>
    public class cLabeledPanel : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Компонента метки
        /// </summary>
        protected System.Windows.Forms.Label lText;

        /// <summary>
        /// Идентификатор панели
        /// </summary>
        protected string _ID = "NOID";

        /// <summary>
        /// Идентификатор панели
        /// </summary>
        public string ID
        {
            get { return _ID; }
            // The ID can be assigned only while it still holds "NOID"; after the first other value
            // is set, later assignments are silently ignored. Assigning "NOID" itself leaves the
            // ID open to a later assignment.
            set { if (_ID == "NOID") _ID = value; }
        } // LabeledPanel.ID (get,set)

        /// <summary>
        /// Текст на кнопке
        /// </summary>
        public string Caption
        {
            get { return lText.Text; }
            // Refresh forces an immediate repaint so the caption is re-aligned to its new size.
            set
            { lText.Text = value; Refresh(); }
        } // LabeledPanel.Caption (set)

        /// <summary>
        /// Горизонтальное выравнивание текста в ячейке
        /// </summary>
        protected eCellAlign_H _Alignment_H = eCellAlign_H.Center;

        /// <summary>
        /// Горизонтальное выравнивание текста в ячейке
        /// </summary>
        public eCellAlign_H AlignHor
        {
            get { return _Alignment_H; }
            // Alignment is applied only in OnPaint, so every alignment setter refreshes to take
            // effect.
            set { _Alignment_H = value; Refresh(); }
        } // LabeledPanel.AlignHor (get,set)

        /// <summary>
        /// Вертикальное выравнивание текста в ячейке
        /// </summary>
        protected eCellAlign_V _Alignment_V = eCellAlign_V.Center;

        /// <summary>
        /// Вертикальное выравнивание текста в ячейке
        /// </summary>
        public eCellAlign_V AlignVert
        {
            get { return _Alignment_V; }
            set { _Alignment_V = value; Refresh(); }
        } // LabeledPanel.AlignVert (get,set)

        /// <summary>
        /// Шрифт метки
        /// </summary>
        public Font TFont
        {
            get { return lText.Font; }
            // A new font changes the label size, so the panel repaints to re-align it.
            set { lText.Font = value; Refresh(); }
        } // LabeledPanel.TFont (get,set)

        /// <summary>
        /// Конструктор
        /// </summary>
        public cLabeledPanel()
        {
            // init must run first because the Caption setter writes to lText. Assigning the
            // caption also triggers a repaint that aligns it.
            init(); // Задание параметров по умолчанию
            Caption = "";
        } // LabeledPanel.LabeledPanel

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_Text"></param>
        public cLabeledPanel(string _Text)
        {
            init(); // Задание параметров по умолчанию

            Caption = _Text;
        } // LabeledPanel.LabeledPanel (string)

        /// <summary>
        /// Инициализация внутренних параметров объекта
        /// </summary>
        private void init()
        {
            // Set up the text label
            lText = new Label();
            lText.Location = new System.Drawing.Point(0, 0);
            // AutoSize makes the label's Width and Height follow the text and font, which the
            // alignment arithmetic in OnPaint relies on.
            lText.AutoSize = true;
            lText.Font = SystemFonts.CaptionFont;
            // The label is a child control, so it is drawn over the panel's background and moved
            // on every paint rather than drawn by the panel.
            Controls.Add(lText);
        } // LabeledPanel.init

        /// <summary>
        /// Перерисовка объекта
        /// </summary>
        protected void Redraw()
        {
            lText.ForeColor = Color.Black;
            lText.Location = new Point((this.Width - lText.Size.Width) / 2, (this.Height - lText.Size.Height) / 2);
            lText.Refresh();
        } // LabeledPanel.Redraw

        /// <summary>
        /// Перерисовка объекта
        /// </summary>
        /// <param name="e">Параметры события</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // В случае необходимости - выравнивание текста в ячейке
            {
                switch (_Alignment_H)
                {
                    case (eCellAlign_H.Center):
                        {
                            // Centring between the margins. For example, width 50, margins 3+3
                            // and label width 20 give Left = 3 + (50 - 6 - 20) / 2 = 15.
                            lText.Left = this.Margin.Left + (this.Width - this.Margin.Horizontal - lText.Width) / 2;
                            break;
                        }
                    case (eCellAlign_H.Left):
                        {
                            lText.Left = this.Margin.Left;
                            break;
                        }
                    case (eCellAlign_H.Right):
                        {
                            // The right edge is kept Margin.Right inside the panel. For example,
                            // 50 - 3 - 20 = 27.
                            lText.Left = this.Width - this.Margin.Right - lText.Width;
                            break;
                        }
                }

                switch (_Alignment_V)
                {
                    case (eCellAlign_V.Center):
                        {
                            // Same rule vertically. For example, height 50, margins 3+3 and label
                            // height 14 give Top = 3 + (50 - 6 - 14) / 2 = 18.
                            lText.Top = this.Margin.Top + (this.Height - this.Margin.Vertical - lText.Height) / 2;
                            break;
                        }
                    case (eCellAlign_V.Top):
                        {
                            lText.Top = this.Margin.Top;
                            break;
                        }
                    case (eCellAlign_V.Bottom):
                        {
                            lText.Top = this.Height - this.Margin.Bottom - lText.Height;
                            break;
                        }
                }

                lText.Refresh();
            }

        } // LabeledPanel.OnPaint


        /// <summary>
        /// Размещение объекта в контейнере
        /// </summary>
        /// <param name="Container">Родительский контейнер</param>
        /// <param name="_Left">Отступ от левой границы</param>
        /// <param name="_Top">Отступ от верхней границы</param>
        /// <param name="_Width">Ширина кнопки</param>
        /// <param name="_Height">Высота кнопки</param>
        public void PutTo(Control Container, int _Left, int _Top, int _Width, int _Height)
        {
            Location = new Point(_Left, _Top);
            Size = new Size(_Width, _Height);
            // Adding to the container's Controls makes this panel its child; location and size are
            // set first so it appears in place.
            Container.Controls.Add(this);
        } // LabeledPanel.PutTo (5 parameters)

        /// <summary>
        /// Размещение объекта в контейнере
        /// </summary>
        /// <param name="Container">Родительский контейнер</param>
        /// <param name="_Left">Отступ от левой границы</param>
        /// <param name="_Top">Отступ от верхней границы</param>
        public void PutTo(Control Container, int _Left, int _Top)
        {
            Location = new Point(_Left, _Top);
            // Size is left as it is, 50x50 by default for a click panel.
            Container.Controls.Add(this);
        } // LabeledPanel.PutTo (3 parameters)

        /// <summary>
        /// Размещение объекта в контейнере
        /// </summary>
        /// <param name="Container">Родительский контейнер</param>
        public void PutTo(Control Container)
        {
            Container.Controls.Add(this);
        } // LabeledPanel.PutTo (1 parameter)

    } // LabeledPanel class


    /// <summary>
    /// Кнопка "как на LCD-панелях" - как переключатель или просто кнопка с нажатием
    /// </summary>
    public class cClickPanel : cLabeledPanel
    {
        /// <summary>
        /// Кнопка доступна для щелчка
        /// </summary>
        protected bool _Enabled = true;

        /// <summary>
        /// == true, если "переключатель", в противном случае - "кнопка с нажатием (а не переключатель)"
        /// </summary>
        public bool IsControl;

        /// <summary>
        /// Состояние кнопки: true - нажата, false - отжата
        /// </summary>
        protected bool _Down = false;

        /// <summary>
        /// "Включенная" кнопка или активная
        /// </summary>
        public bool EnableClck
        {
            get { return _Enabled; }
            // Changing availability repaints to switch between the normal and disabled colours.
            set { _Enabled = value; Refresh(); }
        } // ClickPanel.EnableClck (get,set)

        /// <summary>
        /// Состояние кнопки: true - нажата, false - отжата
        /// </summary>
        public bool Down
        {
            get { return _Down; }
            set { _Down = value; Refresh(); }
        } // ClickPanel.Down (get,set)

        /// <summary>
        /// Цвет текста на кнопке
        /// </summary>
        protected Color _colText;

        /// <summary>
        /// Цвет текста на кнопке
        /// </summary>
        public Color Color_Text
        {
            get { return _colText; }
            set { _colText = value; Refresh(); }
        } // ClickPanel.Color_Text (get,set)

        /// <summary>
        /// Цвет кнопки, когда она нажата
        /// </summary>
        protected Color _colDown;

        /// <summary>
        /// Цвет кнопки, когда она нажата
        /// </summary>
        public Color Color_Down
        {
            get { return _colDown; }
            set { _colDown = value; Refresh(); }
        } // ClickPanel.Color_Down (get,set)

        /// <summary>
        /// Цвет кнопки, когда она не нажата
        /// </summary>
        protected Color _colUp;

        /// <summary>
        /// Цвет кнопки, когда она не нажата
        /// </summary>
        public Color Color_Up
        {
            get { return _colUp; }
            set { _colUp = value; Refresh(); }
        } // ClickPanel.Color_Up (get,set)

        /// <summary>
        /// Цвет кнопки, когда она недоступна
        /// </summary>
        protected Color _colDisable;

        /// <summary>
        /// Цвет кнопки, когда она недоступна
        /// </summary>
        public Color Color_Disabled
        {
            get { return _colDisable; }
            set { _colDisable = value; Refresh(); }
        } // ClickPanel.Color_Disabled (get,set)

        /// <summary>
        /// Текст на кнопке (реализация поля объекта по умолчанию)
        /// </summary>
        public string strText;

        /// <summary>
        /// Конструктор
        /// </summary>
        public cClickPanel()
        {
            // The base constructor has already run its own init, so lText exists before this init
            // hooks its mouse events. Default sets the 50x50 size and single border first.
            Default();
            init();
        } // ClickPanel.ClickPanel

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_IsControl">Является ли кнопка переключателем</param>
        public cClickPanel(bool _IsControl)
        {
            Default();
            init();

            // IsControl is set after initialisation; with the parameterless constructor it stays
            // false and the panel behaves as a push button.
            IsControl = _IsControl;
        } // ClickPanel.ClickPanel (bool)

        /// <summary>
        /// Обработка нажатия кнопки
        /// </summary>
        /// <param name="e">Параметры события</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only a toggle switch (IsControl) that is enabled flips its pressed state. A plain
            // push button never changes Down here, so its colour stays Color_Up unless the host
            // sets Down.
            if (IsControl && _Enabled)
            {
                _Down = !_Down;
            }

            // The click event is raised after the toggle, so handlers read the new Down value. It
            // is raised whether or not the panel is enabled; handlers that must ignore disabled
            // clicks have to check EnableClck themselves.
            if (evClick != null)
                evClick(this, new evClickPanelClickEventArgs());

            base.OnMouseDown(e);
            // Repaints so the colour for the new state shows at once, since _Down was changed
            // directly and not through the Down setter.
            Refresh();
        } // ClickPanel.OnMouseDown

        /// <summary>
        /// Перерисовка объекта
        /// </summary>
        /// <param name="e">Параметры события</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Colours are chosen before base.OnPaint, which then re-aligns the caption. A disabled
            // panel always uses the system grey text colour, ignoring Color_Text.
            if (_Enabled)
            {
                lText.ForeColor = _colText;
                // Down selects between the pressed and released colours only while the panel is
                // enabled.
                BackColor = _Down ? _colDown : _colUp;
            }
            else
            {
                lText.ForeColor = SystemColors.GrayText;
                BackColor = _colDisable;
            }

            base.OnPaint(e);
        } // ClickPanel.OnPaint

        /// <summary>
        /// Задание параметров по умолчанию
        /// </summary>
        protected void Default()
        {
            strText = "Button";
            Width = 50;
            Height = 50;
            BorderStyle = BorderStyle.FixedSingle;
        } // ClickPanel.Default

        /// <summary>
        /// Инициализация внутренних параметров объекта
        /// </summary>
        private void init()
        {
            Cursor = Cursors.Hand;
            _colDown = Color.LawnGreen;
            _colUp = Color.White;
            // The defaults are green when pressed, white when released, the system button face
            // when disabled, and black text.
            _colDisable = SystemColors.ButtonFace;
            _colText = Color.Black;

            // The label sits on top of the panel and would otherwise swallow clicks on the
            // caption. Forwarding its mouse events makes a click on the text count as a panel
            // click. The event coordinates stay relative to the label.
            lText.MouseDown += new MouseEventHandler(lText_MouseDown);
            lText.MouseUp += new MouseEventHandler(lText_MouseUp);
        } // ClickPanel.init

        /// <summary>
        /// Обработка завершения щелчка мыши на кнопке
        /// </summary>
        /// <param name="sender">Излучатель события</param>
        /// <param name="e">Параметры события</param>
        private void lText_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        } // ClickPanel.lText_MouseUp

        /// <summary>
        /// Обработка события MouseDown на кнопке
        /// </summary>
        /// <param name="sender">Излучатель события</param>
        /// <param name="e">Параметры события</param>
        private void lText_MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        } // ClickPanel.lText_MouseDown

        public event System.EventHandler<evClickPanelClickEventArgs> evClick;

    } // ClickPanel class


    #region "enum"


    /// <summary>
    /// Тип горизонтального выравнивания текста в ячейке
    /// </summary>
    public enum eCellAlign_H
    {
        Left = 0,
        Center = 1,
        Right = 2
    } // eCellAlign_H


    /// <summary>
    /// Тип вертикального выравнивания текста в ячейке
    /// </summary>
    public enum eCellAlign_V
    {
        Top = 0,
        Center = 1,
        Bottom = 2
    } // eCellAlign_V


    #endregion



} // namespace
