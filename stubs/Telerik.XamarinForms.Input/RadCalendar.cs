// Stand-in for Telerik's RadCalendar (Telerik.XamarinForms.Input, which NuGet here doesn't serve),
// as CalendarioPage uses it: a month made of plain Forms views — a title with buttons to the
// previous and next month, the day names, and a button for each day. Tapping a day between
// MinDate and MaxDate makes it SelectedDate. SetStyleForCell is asked about each day when the
// days are made (when a setting of the calendar or its binding context changes), as the real
// calendar asks when it draws them.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadCalendar : ContentView
    {
        public static readonly BindableProperty MinDateProperty = Criar(nameof(MinDate), typeof(DateTime), DateTime.MinValue);

        public static readonly BindableProperty MaxDateProperty = Criar(nameof(MaxDate), typeof(DateTime), DateTime.MaxValue);

        public static readonly BindableProperty SelectedDateProperty = Criar(nameof(SelectedDate), typeof(DateTime?), null, BindingMode.TwoWay);

        public static readonly BindableProperty DisplayDateProperty = Criar(nameof(DisplayDate), typeof(DateTime), DateTime.Today);

        public static readonly BindableProperty ViewModeProperty = Criar(nameof(ViewMode), typeof(CalendarViewMode), CalendarViewMode.Month);

        public static readonly BindableProperty SelectionModeProperty = Criar(nameof(SelectionMode), typeof(CalendarSelectionMode), CalendarSelectionMode.Single);

        public static readonly BindableProperty DayNamesDisplayModeProperty = Criar(nameof(DayNamesDisplayMode), typeof(DisplayMode), DisplayMode.Show);

        public static readonly BindableProperty TitleCellStyleProperty = Criar(nameof(TitleCellStyle), typeof(CalendarCellStyle), null);

        public static readonly BindableProperty DayNameCellStyleProperty = Criar(nameof(DayNameCellStyle), typeof(CalendarCellStyle), null);

        public static readonly BindableProperty TodayCellStyleProperty = Criar(nameof(TodayCellStyle), typeof(CalendarCellStyle), null);

        public static readonly BindableProperty SelectedCellStyleProperty = Criar(nameof(SelectedCellStyle), typeof(CalendarCellStyle), null);

        public static readonly BindableProperty DisabledCellStyleProperty = Criar(nameof(DisabledCellStyle), typeof(CalendarCellStyle), null);

        public RadCalendar()
        {
            Montar();
        }

        public DateTime MinDate
        {
            get => (DateTime)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public DateTime MaxDate
        {
            get => (DateTime)GetValue(MaxDateProperty);
            set => SetValue(MaxDateProperty, value);
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        /// <summary>
        /// A date of the month shown.
        /// </summary>
        public DateTime DisplayDate
        {
            get => (DateTime)GetValue(DisplayDateProperty);
            set => SetValue(DisplayDateProperty, value);
        }

        public CalendarViewMode ViewMode
        {
            get => (CalendarViewMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        public CalendarSelectionMode SelectionMode
        {
            get => (CalendarSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public DisplayMode DayNamesDisplayMode
        {
            get => (DisplayMode)GetValue(DayNamesDisplayModeProperty);
            set => SetValue(DayNamesDisplayModeProperty, value);
        }

        public CalendarCellStyle TitleCellStyle
        {
            get => (CalendarCellStyle)GetValue(TitleCellStyleProperty);
            set => SetValue(TitleCellStyleProperty, value);
        }

        public CalendarCellStyle DayNameCellStyle
        {
            get => (CalendarCellStyle)GetValue(DayNameCellStyleProperty);
            set => SetValue(DayNameCellStyleProperty, value);
        }

        public CalendarCellStyle TodayCellStyle
        {
            get => (CalendarCellStyle)GetValue(TodayCellStyleProperty);
            set => SetValue(TodayCellStyleProperty, value);
        }

        public CalendarCellStyle SelectedCellStyle
        {
            get => (CalendarCellStyle)GetValue(SelectedCellStyleProperty);
            set => SetValue(SelectedCellStyleProperty, value);
        }

        public CalendarCellStyle DisabledCellStyle
        {
            get => (CalendarCellStyle)GetValue(DisabledCellStyleProperty);
            set => SetValue(DisabledCellStyleProperty, value);
        }

        /// <summary>
        /// Gives the style of a cell, or null to keep the calendar's own.
        /// </summary>
        public Func<CalendarCell, CalendarCellStyle> SetStyleForCell { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Montar();
        }

        private static BindableProperty Criar(string nome, Type tipo, object padrao, BindingMode modo = BindingMode.OneWay)
        {
            return BindableProperty.Create(nome, tipo, typeof(RadCalendar), padrao, modo,
                propertyChanged: (calendario, antigo, novo) => ((RadCalendar)calendario).Montar());
        }

        private static DateTime Mes(DateTime data)
        {
            return new DateTime(data.Year, data.Month, 1);
        }

        private void Montar()
        {
            var mes = Mes(DisplayDate);
            if (mes < Mes(MinDate))
            {
                mes = Mes(MinDate);
            }
            if (mes > Mes(MaxDate))
            {
                mes = Mes(MaxDate);
            }

            var grade = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            for (int coluna = 0; coluna < 7; coluna++)
            {
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            var anterior = new Button { Text = "<", Command = new Command(() => DisplayDate = mes.AddMonths(-1), () => mes > Mes(MinDate)) };
            var titulo = new Label { Text = mes.ToString("MMMM yyyy", CultureInfo.CurrentCulture), HorizontalTextAlignment = TextAlignment.Center };
            var proximo = new Button { Text = ">", Command = new Command(() => DisplayDate = mes.AddMonths(1), () => mes < Mes(MaxDate)) };
            Aplicar(titulo, TitleCellStyle);
            grade.Children.Add(anterior, 0, 0);
            grade.Children.Add(titulo, 1, 0);
            Grid.SetColumnSpan(titulo, 5);
            grade.Children.Add(proximo, 6, 0);

            var formato = CultureInfo.CurrentCulture.DateTimeFormat;
            for (int coluna = 0; coluna < 7; coluna++)
            {
                var nome = new Label { Text = formato.AbbreviatedDayNames[((int)formato.FirstDayOfWeek + coluna) % 7], HorizontalTextAlignment = TextAlignment.Center };
                Aplicar(nome, DayNameCellStyle);
                grade.Children.Add(nome, coluna, 1);
            }

            var deslocamento = ((int)mes.DayOfWeek - (int)formato.FirstDayOfWeek + 7) % 7;
            for (int dia = 1; dia <= DateTime.DaysInMonth(mes.Year, mes.Month); dia++)
            {
                var data = new DateTime(mes.Year, mes.Month, dia);
                var dentro = data >= MinDate.Date && data <= MaxDate.Date;
                var botao = new Button { Text = dia.ToString(CultureInfo.CurrentCulture), Command = new Command(() => SelectedDate = data, () => dentro) };
                if (data == DateTime.Today)
                {
                    Aplicar(botao, TodayCellStyle);
                }
                if (SelectedDate.HasValue && SelectedDate.Value.Date == data)
                {
                    Aplicar(botao, SelectedCellStyle);
                }
                if (!dentro)
                {
                    Aplicar(botao, DisabledCellStyle);
                }
                if (SetStyleForCell != null)
                {
                    Aplicar(botao, SetStyleForCell(new CalendarDayCell { Date = data, Text = botao.Text }));
                }
                // Only the days of this month get a button, so the cells before day 1 and after
                // the last day stay empty, unlike Telerik's month view, which fills them with days
                // of the previous and next months.
                var posicao = deslocamento + dia - 1;
                grade.Children.Add(botao, posicao % 7, 2 + posicao / 7);
            }

            Content = grade;
        }

        private static void Aplicar(Label celula, CalendarCellStyle estilo)
        {
            if (estilo == null)
            {
                return;
            }
            celula.BackgroundColor = estilo.BackgroundColor;
            celula.TextColor = estilo.TextColor;
            celula.FontAttributes = estilo.FontAttributes;
            if (estilo.FontSize > 0)
            {
                celula.FontSize = estilo.FontSize;
            }
        }

        private static void Aplicar(Button celula, CalendarCellStyle estilo)
        {
            if (estilo == null)
            {
                return;
            }
            celula.BackgroundColor = estilo.BackgroundColor;
            celula.BorderColor = estilo.BorderColor;
            celula.TextColor = estilo.TextColor;
            celula.FontAttributes = estilo.FontAttributes;
            if (estilo.FontSize > 0)
            {
                celula.FontSize = estilo.FontSize;
            }
        }
    }
}
