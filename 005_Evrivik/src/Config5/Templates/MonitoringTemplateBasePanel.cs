using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Devices;

namespace Evrivik.Config5.Templates
{
	/// <summary>
	/// Базовый класс для контролов-панелей шаблонов мониторинга, используемых в режиме редактирования.
	/// Для используемого контрола шаблона мониторинга сам Панели может не существовать.
	/// </summary>
	public class MonitoringTemplateBasePanel : ConfigurationTemplateEditPanel
	{
        /// <summary>
        /// NaN stands for "no value yet", so IsValueNumber is false until the first SetValue call.
        /// </summary>
        private object value = double.NaN;
        private DateTime datetime = DateTime.MinValue;
        private uint state = 0;

        private Timer selectionTimer;
        private Color? savedBackColor;

        public MonitoringTemplateBasePanel()
            : base()
        {
            selectionTimer = new Timer();
            // The highlight lasts for one tick, about 0.9 seconds, after the latest value arrives.
            selectionTimer.Interval = 900;
            selectionTimer.Enabled = false;
            selectionTimer.Tick += new EventHandler(SelectionTimer_Tick);
        }

        /// <summary>
        /// IOA, ассоциированный с контролом-панелью шаблона мониторинга
        /// </summary>
        public uint IOA
        {
            get
            {
                // This throws instead of returning a default, so callers like CreateLabel and
                // ToolTip need a data-point template control.
                if (TemplateControl is MonitoringTemplateDataPointBaseControl)
                    return ((MonitoringTemplateDataPointBaseControl)TemplateControl).IOA;
                else throw new InvalidOperationException("TemplateControl must be MonitoringTemplateDataPointBaseControl or one of its descendants.");
            }
        }

        /// <summary>
        /// Тип точки ввода-вывода
        /// </summary>
        public DataPointType? PointType
        {
            get
            {
                if (TemplateControl is MonitoringTemplateDataPointBaseControl)
                    return ((MonitoringTemplateDataPointBaseControl)TemplateControl).DataPointType;
                else throw new InvalidOperationException("TemplateControl must be MonitoringTemplateDataPointBaseControl or one of its descendants.");
            }
        }

        /// <summary>
        /// Точка ввода-вывода, ассоциированная с контролом-панелью шаблона мониторинга
        /// </summary>
        public IDeviceDataPoint DataPoint
        {
            // This returns null when there is no workspace or no matching point. Callers then fall
            // back to showing the raw IOA.
            get { return Workspace != null ? Workspace.FindDataPoint(TemplateControl as MonitoringTemplateDataPointBaseControl) : null; }
        }

        /// <summary>
        /// Текущее значение панели.
        /// Установка значения игнорируется, значение задается методом SetValue.
        /// </summary>
        public override object Value
        {
            get { return value; }
            set
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Возвращает признак того, является ли текущее значение панели числом
        /// </summary>
        public bool IsValueNumber
        {
            get
            {
                return Utils.IsNumericType(Value) &&
                    (!(Value is double) || (!double.IsNaN((double)Value) && !double.IsInfinity((double)Value))) &&
                    (!(Value is float) || (!float.IsNaN((float)Value) && !float.IsInfinity((float)Value)));
            }
        }

        /// <summary>
        /// Время последнего изменения значения контрола
        /// </summary>
        public DateTime DateTime
        {
            get { return datetime; }
        }

        /// <summary>
        /// Состояние качества параметра
        /// </summary>
        public uint State
        {
            get { return state; }
        }
        
        /// <summary>
        /// Создает контрол - надпись
        /// </summary>
        protected override void CreateLabel()
        {
            MonitoringTemplateDataPointBaseControl Ctrl = TemplateControl as MonitoringTemplateDataPointBaseControl;
            if (Ctrl == null || Ctrl.LabelParameterRelation == LabelParameterRelation.None)
                return; // нет надписи
            //Фактически - надпись не является редактируемым элементом. Контрол надписи можно не сохранять, потому что он не входит в EditControls
            this.Label = new Label();
            Label.MaximumSize = new Size(Ctrl.Width, Ctrl.Height);
            Label.AutoSize = true;
            Label.Location = new Point(0, 0); //Тут только относительное расположение
            //Получаем описание выбранного элемента
            if (DataPoint != null)
                Label.Text = DataPoint.Caption;
            else Label.Text = string.Format("IOA: {0}", IOA);
            Label.Parent = this;
            try
            {
                //Пробуем распространить подходящие свойства шаблона на контрол - надпись
                Label.Font = Ctrl.Font;
                Label.ForeColor = Ctrl.ForeColor;
                Label.BackColor = Color.Transparent;
            }
            catch { }
        }

        private void SelectionTimer_Tick(object sender, EventArgs e)
        {
            // The colour is restored only once, and the saved colour is cleared so that the next
            // flash captures the current colour again.
            if (savedBackColor.HasValue)
            {
                this.BackColor = savedBackColor.Value;
                savedBackColor = null;
            }
            selectionTimer.Stop();
        }

        /// <summary>
        /// Вовзращает значение true, если контрол получил новое значение с некорректным качеством, иначе false
        /// </summary>
        /// <param name="state">Качество нового значения контрола</param>
        /// <returns></returns>
        protected virtual bool IsInvalidValue(uint state)
        {
            // Bit 7 (value 128) of the quality state marks a value as invalid. Subclasses may use
            // other bits.
            return (state & 128u) == 128u;
        }

        /// <summary>
        /// Устанавливает значение контрола
        /// </summary>
        /// <param name="value">Новое значение контрола</param>
        /// <param name="datetime">Время присвоения нового значения</param>
        /// <param name="state">Качество нового значения контрола</param>
        public virtual void SetValue(object value, DateTime datetime, uint state)
        {
            //Кратковременная подсветка панели при получении значения
            selectionTimer.Stop();
            // The colour is saved only when no flash is running. Back-to-back values would
            // otherwise save yellow as the "original" colour and leave the panel stuck yellow.
            if (!savedBackColor.HasValue)
                savedBackColor = this.BackColor;
            this.BackColor = Color.Yellow;
            // Restarting the timer extends the highlight, so a steady stream of values keeps the
            // panel yellow.
            selectionTimer.Start();
            this.value = value;
            this.datetime = datetime;
            this.state = state;
            if (EditControl != null)
            {
                ToolTip.SetToolTip(EditControl, GetDataPointToolTip());
            }
        }
        
        /// <summary>
        /// Возвращает текст всплывающей подсказки для контрола
        /// </summary>
        /// <returns></returns>
        public virtual string GetDataPointToolTip()
        {
            StringBuilder sb = new StringBuilder();
            if (DataPoint != null)
            {
                sb.Append(DataPoint.Caption);
                sb.Append(" ");
                sb.Append(DataPoint.ValueToString(Value, DateTime, null));
                // Units are added only to real numbers, so NaN and non-numeric values are shown
                // without one.
                if (IsValueNumber && !String.IsNullOrEmpty(DataPoint.Unit))
                {
                    sb.Append(" ");
                    sb.Append(DataPoint.Unit);
                }
            }
            else
            {
                sb.Append("IOA = ");
                sb.Append(IOA);
                sb.Append(", Value = ");
                sb.Append(Value);
            }
            sb.AppendLine();
            sb.Append(DateTime);
            return sb.ToString();
        }
    }
}
