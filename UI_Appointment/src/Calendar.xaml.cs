/*
 * Draws and drives a month calendar control for the owning AppointmentPanel: a title row with
 * previous and next arrows and a clickable date label, and a 6 by 7 grid of day numbers with
 * today, selection and hover highlights. Paint rebuilds every grid element from selectedMonth and
 * asks the owner for each day's due-date or appointment state. SetSelection and SetToday then
 * place highlight rectangles on that fresh grid, so they must run after each Paint. Mouse handlers
 * turn pointer positions into grid cells, read the day back from the cell text and push the chosen
 * date to the owner. Expanded mode shows the month grid; collapsed mode hides it, and the arrows
 * then step the owner's selected date one day at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Globalization;

using seltaRenInterface;

using UI_Task;

namespace UI_Appointment
{
	/*
	 * The Widget class for the calendar. "Expand" and "Collpase" methods are the main methods for
	 * collapsing and expanding the calendar.
	 */
	public partial class Calendar : System.Windows.Controls.UserControl
	{
		private const int NUMBER_OF_DAYS_IN_WEEK = 7;
		/// <summary>
		/// Six rows give 42 cells, enough for the worst case of 7 leading previous-month days plus
		/// 31 days (38 cells).
		/// </summary>
		private const int NUMBER_OF_WEEKS_IN_MONTH = 6;

		/// <summary>
		/// Which month a grid cell belongs to; it picks the styling in Paint and the month shift
		/// when a cell is clicked or hovered.
		/// </summary>
		private enum DateType {LastMonthDate, CurrentMonthDate, NextMonthDate};
		/// <summary>
		/// The panel that holds the selected date, the per-day states, the tooltips and the
		/// recovery timer; the calendar reads and writes its SelectedDate and changes its heights
		/// on expand and collapse.
		/// </summary>
		private AppointmentPanel owner;
		private Rectangle weekdaysBackgroundRectangle;
		private TextBlock[] weekdaysTextBlocks;
		/// <summary>
		/// Day-number text blocks indexed [row, column] and rebuilt by Paint; column 0 always holds
		/// Sundays. Their text is the only record of each cell's day, parsed back with int.Parse by
		/// the selection and mouse code.
		/// </summary>
		private TextBlock[,] dateTextBlocks;
		/// <summary>
		/// Marker rectangles for days with appointments, indexed like dateTextBlocks; null where a
		/// day has no marker, which ChangeWidth checks before moving one.
		/// </summary>
		private Rectangle[,] alertRectangles;
		private ToolTip dueDateToolTip;
		private Rectangle todayRectangle;
		private Rectangle selectionRectangle;
		private Rectangle preSelectionRectangle;
		private Polygon leftArrowTriangle, rightArrowTriangle;
		/// <summary>
		/// Parallel to dateTextBlocks: whether each cell is a previous-, current- or next-month
		/// day.
		/// </summary>
		private DateType[,] dateTypes;
		private bool isExpanded;
		/// <summary>
		/// The displayed month. Normally the 1st, but the collapsed-mode arrows store the full
		/// selected date here; Paint and SetSelection only read its year and month.
		/// </summary>
		private DateTime selectedMonth;
		private bool isInSelectionMode;
		/// <summary>
		/// Columns of the selection and today highlights, kept so ChangeWidth can move them
		/// horizontally without searching the grid again.
		/// </summary>
		private int selectionX, todayX;
		/// <summary>
		/// Set by a press on the grid or on the date label and cleared by the matching release, so
		/// a release only acts when the press started on this control. The grid and the label share
		/// this one flag.
		/// </summary>
		private bool isLeftButtonDown;
		/// <summary>
		/// Last cell the hover highlight was placed on; -1 means none, so the next move always
		/// updates it.
		/// </summary>
		private int prevPreSelectionIndexX = -1;
		private int prevPreSelectionIndexY = -1;
		
		public bool IsExpanded
		{
			get {return isExpanded;}
			// Only stores the flag; Expand and Collapse do the layout changes.
			set {isExpanded = value;}
		}
		public DateTime SelectedMonth
		{
			get {return selectedMonth;}
			// Repaints the grid for the new month, updates the title and re-places the today
			// highlight. Paint recreates the selection highlight hidden, and it stays hidden until
			// SetSelection is called.
			set
			{
				selectedMonth = value;
				this.Paint();
				this.UpdateTitle();
				this.SetToday();
			}
		}
		public bool IsInSelectionMode
		{
			get {return isInSelectionMode;}
			set {isInSelectionMode = value;}
		}

		/*
		 * The constructor.
		 * "isExpanded" default to true.
		 * "selectedMonth" defualt to the current month
		 */
		public Calendar(AppointmentPanel apptControl)
		{
			this.InitializeComponent();
			// Sets the layout constants to the default width before any position is taken from
			// them. The constructor doesn't paint, so the grid fields stay null until Paint runs,
			// and ChangeWidth, SetSelection and SetToday need a Paint first.
			CalendarConstants.ChangeWidth(CalendarConstants.CALENDAR_WIDTH);

			owner = apptControl;
			selectedMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			isExpanded = true;
			dueDateToolTip = new ToolTip();

			this.InitializeTitle();
		}

		/*
		 * Initialize the title section, which inlucdes the two triangles at the left and right of
		 * the title and controls the month forward and backward
		 */
		public void InitializeTitle()
		{
			// Semi-transparent blue (alpha 100) used as the arrows' resting colour; the arrow
			// MouseLeave handlers restore the same value.
			SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(100, 37, 137, 217));

			leftArrowTriangle = new Polygon();
			// Tip at the origin pointing left, with the base 5 units to its right.
			leftArrowTriangle.Points.Add(new Point(0, 0));
			leftArrowTriangle.Points.Add(new Point(5, -4));
			leftArrowTriangle.Points.Add(new Point(5, 4));
			leftArrowTriangle.Fill = brush;
			leftArrowTriangle.Stroke = brush;
			leftArrowTriangle.MouseLeftButtonUp += new MouseButtonEventHandler(leftArrow_MouseLeftButtonUp);
			leftArrowTriangle.MouseEnter += new MouseEventHandler(leftArrow_MouseEnter);
			leftArrowTriangle.MouseLeave += new MouseEventHandler(leftArrow_MouseLeave);
			Canvas.SetTop(leftArrowTriangle, 14);
			Canvas.SetLeft(leftArrowTriangle, 10);
			titleCanvas.Children.Add(leftArrowTriangle);

			rightArrowTriangle = new Polygon();
			// Mirror image with the tip at the origin pointing right, so placing it at width-10,
			// as ChangeWidth does, keeps the tip 10 units from the right edge.
			rightArrowTriangle.Points.Add(new Point(0, 0));
			rightArrowTriangle.Points.Add(new Point(-5, -4));
			rightArrowTriangle.Points.Add(new Point(-5, 4));
			rightArrowTriangle.Fill = brush;
			rightArrowTriangle.Stroke = brush;
			rightArrowTriangle.MouseLeftButtonUp += new MouseButtonEventHandler(rightArrow_MouseLeftButtonUp);
			rightArrowTriangle.MouseEnter += new MouseEventHandler(rightArrow_MouseEnter);
			rightArrowTriangle.MouseLeave += new MouseEventHandler(rightArrow_MouseLeave);
			Canvas.SetTop(rightArrowTriangle, 14);
			Canvas.SetLeft(rightArrowTriangle, 200);
			titleCanvas.Children.Add(rightArrowTriangle);
		}

		/*
		 * Update the title's value, which depends on the "expanded" flag and the selected month 
		 */
		public void UpdateTitle()
		{
			// Expanded shows the long month name and year; collapsed shows weekday, short month
			// with day, and year of the owner's selected date, tinted blue when that date is
			// today.
			if(isExpanded)
			{
				dateLabel1.Content = CalendarConstants.LONG_MONTHS_OF_YEAR[selectedMonth.Month-1];
				dateLabel2.Content = "";
				dateLabel3.Content = selectedMonth.Year.ToString();
			
				dateLabel1.Foreground = Brushes.Black;
				dateLabel2.Foreground = Brushes.Black;
				dateLabel3.Foreground = Brushes.Black;

				// Labels are shifted by half the difference between the control's width and
				// CalendarConstants.CALENDAR_WIDTH, e.g. a width 40 wider shifts each label 20 to
				// the right.
				Canvas.SetLeft(dateLabel1, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+40);
				Canvas.SetLeft(dateLabel2, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+100);
				Canvas.SetLeft(dateLabel3, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+120);
			}
			else
			{
				ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();
				DayOfWeek dayOfWeek = calendar.GetDayOfWeek(owner.SelectedDate);

				dateLabel1.Content = dayOfWeek.ToString();
				dateLabel2.Content = CalendarConstants.SHORT_MONTHS_OF_YEAR[owner.SelectedDate.Month-1]+ " " + owner.SelectedDate.Day;
				dateLabel3.Content = owner.SelectedDate.Year.ToString();
								
				// Compares only year, month and day, so the time of day in DateTime.Now doesn't
				// matter.
				if(owner.SelectedDate.Year == DateTime.Now.Year && owner.SelectedDate.Month == DateTime.Now.Month && owner.SelectedDate.Day == DateTime.Now.Day)
				{
					SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(225, 37, 137, 217));
					dateLabel1.Foreground = brush;
					dateLabel2.Foreground = brush;
					dateLabel3.Foreground = brush;
				}
				else
				{
					dateLabel1.Foreground = Brushes.Black;
					dateLabel2.Foreground = Brushes.Black;
					dateLabel3.Foreground = Brushes.Black;
				}
				
				Canvas.SetLeft(dateLabel1, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+20);
				Canvas.SetLeft(dateLabel2, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+100);
				Canvas.SetLeft(dateLabel3, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+150);
			}
		}

		/*
		 * Paint the calendar
		 */
		public void Paint()
		{
			// Removes every child, including the highlights and markers of the previous paint; the
			// XAML background and outline rectangles are re-added, the outline last so it draws on
			// top.
			calendarCanvas.Children.Clear();
			calendarCanvas.Children.Add(calendarBackgroundRectangle);
			
			weekdaysBackgroundRectangle = new Rectangle();
			weekdaysBackgroundRectangle.Width = CalendarConstants.WeekdaysBackgroundRectWidth;
			weekdaysBackgroundRectangle.Height = CalendarConstants.WeekdaysBackgroundRectHeight;
			weekdaysBackgroundRectangle.RadiusX = CalendarConstants.WeekdaysBackgroundRectRounding;
			weekdaysBackgroundRectangle.RadiusY = CalendarConstants.WeekdaysBackgroundRectRounding;

			SolidColorBrush brush = new SolidColorBrush();
			brush.Color = Brushes.CornflowerBlue.Color;
			weekdaysBackgroundRectangle.Stroke = brush;
			weekdaysBackgroundRectangle.Fill = brush;

			Canvas.SetLeft(weekdaysBackgroundRectangle, CalendarConstants.WeekdaysBackgroundRectLeftX);
			Canvas.SetTop(weekdaysBackgroundRectangle, CalendarConstants.WeekdaysBackgroundRectTopY);
			calendarCanvas.Children.Add(weekdaysBackgroundRectangle);

			weekdaysTextBlocks = new TextBlock[NUMBER_OF_DAYS_IN_WEEK];
			for(int i=0; i<NUMBER_OF_DAYS_IN_WEEK; i++)
			{
				weekdaysTextBlocks[i] = new TextBlock();
				weekdaysTextBlocks[i].Text = CalendarConstants.SHORT_DAYS_OF_WEEK[i];
				weekdaysTextBlocks[i].FontSize = CalendarConstants.WeekdayTextFontSize;
				weekdaysTextBlocks[i].FontFamily = CalendarConstants.WEEKDAY_TEXT_FONT_FAMILY;
				weekdaysTextBlocks[i].Foreground = Brushes.White;
				Canvas.SetLeft(weekdaysTextBlocks[i], CalendarConstants.WeekdayTextLeftX+(i*CalendarConstants.WeekdayTextWidth));
				Canvas.SetTop(weekdaysTextBlocks[i], CalendarConstants.WeekdayTextTopY);
				calendarCanvas.Children.Add(weekdaysTextBlocks[i]);
			}
			
			//calculate the number of last month's dates to show before the first of the month
			ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();
			DateTime lastMonth = selectedMonth.AddMonths(-1);
			int numDaysInLastMonth = DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month);
			int maxDaysInCurrentMonth = DateTime.DaysInMonth(selectedMonth.Year, selectedMonth.Month);
			int numLastMonthDates = 0;
			// Counts the leading cells before the 1st so that column 0 is a Sunday; a month
			// starting on Sunday gets a full row of 7 previous-month days rather than none.
			// Example: March 2024 starts on a Friday, so 5 cells show February 25 to 29 before
			// March 1.
			switch(calendar.GetDayOfWeek(new DateTime(selectedMonth.Year, selectedMonth.Month, 1)))
			{
				case DayOfWeek.Sunday: numLastMonthDates = 7; break;
				case DayOfWeek.Monday: numLastMonthDates = 1; break;
				case DayOfWeek.Tuesday: numLastMonthDates = 2; break;
				case DayOfWeek.Wednesday: numLastMonthDates = 3; break;
				case DayOfWeek.Thursday: numLastMonthDates = 4; break;
				case DayOfWeek.Friday: numLastMonthDates = 5; break;
				case DayOfWeek.Saturday: numLastMonthDates = 6; break;
			}

			//Today's rectangle
			todayRectangle = new Rectangle();
			todayRectangle.Width = CalendarConstants.DateSelectionRectWidth;
			todayRectangle.Height = CalendarConstants.DateSelectionRectHeight;
			todayRectangle.RadiusX = CalendarConstants.DateSelectionRectRounding;
			todayRectangle.RadiusY = CalendarConstants.DateSelectionRectRounding;
			todayRectangle.Fill = Brushes.LightGray;
			todayRectangle.Stroke = Brushes.LightGray;
			// Added before the day numbers so it draws beneath them; hidden until SetToday places
			// it.
			todayRectangle.Visibility = Visibility.Hidden;
			calendarCanvas.Children.Add(todayRectangle);
			
			int typeIndex, number;
			dateTextBlocks = new TextBlock[NUMBER_OF_WEEKS_IN_MONTH, NUMBER_OF_DAYS_IN_WEEK];
			alertRectangles = new Rectangle[NUMBER_OF_WEEKS_IN_MONTH, NUMBER_OF_DAYS_IN_WEEK];
			dateTypes = new DateType[NUMBER_OF_WEEKS_IN_MONTH, NUMBER_OF_DAYS_IN_WEEK];
			// One day before the first cell, because the loop advances date before using it; for
			// March 2024 this is February 24, so the first cell is February 25.
			DateTime date = new DateTime(lastMonth.Year, lastMonth.Month, (numDaysInLastMonth-numLastMonthDates));

			for(int i=0; i<NUMBER_OF_WEEKS_IN_MONTH; i++)
			{
				for(int j=0; j<NUMBER_OF_DAYS_IN_WEEK; j++)
				{
					// Linear cell index 0..41: indexes below numLastMonthDates are previous-month
					// days, the next maxDaysInCurrentMonth indexes are the current month, and the
					// rest restart at 1 for the next month.
					typeIndex = i*NUMBER_OF_DAYS_IN_WEEK+j;
					dateTextBlocks[i,j] = new TextBlock();

					if(typeIndex<numLastMonthDates) //last month's dates
					{
						number = typeIndex+1+(numDaysInLastMonth-numLastMonthDates);
						dateTypes[i,j] = DateType.LastMonthDate; 
					}
					else if(typeIndex >= (maxDaysInCurrentMonth+numLastMonthDates))//next month's date 
					{
						// For March 2024 (5 leading cells, 31 days) index 36 is the first April
						// cell and gets 36+1-31-5 = 1.
						number = typeIndex+1-maxDaysInCurrentMonth-numLastMonthDates;
						dateTypes[i,j] = DateType.NextMonthDate;
					}
					else //current month's date
					{
						number = typeIndex+1-numLastMonthDates;
						dateTypes[i,j] = DateType.CurrentMonthDate;
					}

					//for the current month, make bold and shade it
					dateTextBlocks[i,j].FontWeight = FontWeights.Bold;

					//alert date
					date = date.AddDays(1);
					// date tracks the real date of this cell across all three months, so the
					// owner's day state applies to the right day.
					DayState dayState = owner.GetDayState(date);
					switch(dayState)
					{
						// Due dates colour the number; appointments add a copy of the XAML
						// alertRectangle beside it. Days outside the current month get muted
						// colours and normal weight instead of bold.
						case DayState.DUEDATE:
							if(dateTypes[i,j] == DateType.CurrentMonthDate)
							{
								dateTextBlocks[i,j].Foreground = Brushes.DodgerBlue;
							}
							else
							{
								dateTextBlocks[i,j].Foreground = Brushes.DarkSeaGreen;
								dateTextBlocks[i,j].FontWeight = FontWeights.Normal;
							}
							alertRectangles[i,j] = null;
							break;
						case DayState.APPOINTMENT:
							if(dateTypes[i,j] == DateType.CurrentMonthDate)
							{
								dateTextBlocks[i,j].Foreground = Brushes.Black;
							}
							else
							{
								dateTextBlocks[i,j].Foreground = Brushes.Gray;
								dateTextBlocks[i,j].FontWeight = FontWeights.Normal;
							}
							// A new rectangle per day, since a WPF element can have only one
							// parent; only Width, Height and Fill are copied from the template.
							Rectangle alertRectangleClone1 = new Rectangle();
							alertRectangleClone1.Width = alertRectangle.Width;
							alertRectangleClone1.Height = alertRectangle.Height;
							alertRectangleClone1.Fill = alertRectangle.Fill;
							alertRectangles[i,j] = alertRectangleClone1;
							calendarCanvas.Children.Add(alertRectangleClone1);
							// Placed one font size to the right of the number's left edge and 3
							// units above its top.
							Canvas.SetLeft(alertRectangleClone1, CalendarConstants.DateTextLeftX+(j*CalendarConstants.DateTextWidth)+CalendarConstants.DateTextFontSize);
							Canvas.SetTop(alertRectangleClone1, CalendarConstants.DateTextTopY+(i*CalendarConstants.DateTextHeight)-3);
							break;
						case DayState.DUEDATE_AND_APPOINTMENT:
							if(dateTypes[i,j] == DateType.CurrentMonthDate)
							{
								dateTextBlocks[i,j].Foreground = Brushes.DodgerBlue;
							}
							else
							{
								dateTextBlocks[i,j].Foreground = Brushes.DarkSeaGreen;
								dateTextBlocks[i,j].FontWeight = FontWeights.Normal;
							}
							Rectangle alertRectangleClone2 = new Rectangle();
							alertRectangleClone2.Width = alertRectangle.Width;
							alertRectangleClone2.Height = alertRectangle.Height;
							alertRectangleClone2.Fill = alertRectangle.Fill;
							alertRectangles[i,j] = alertRectangleClone2;
							calendarCanvas.Children.Add(alertRectangleClone2);
							Canvas.SetLeft(alertRectangleClone2, CalendarConstants.DateTextLeftX+(j*CalendarConstants.DateTextWidth)+CalendarConstants.DateTextFontSize);
							Canvas.SetTop(alertRectangleClone2, CalendarConstants.DateTextTopY+(i*CalendarConstants.DateTextHeight)-3);
							break;
						default:
							if(dateTypes[i,j] == DateType.CurrentMonthDate)
								dateTextBlocks[i,j].Foreground = Brushes.Black;
							else
							{
								dateTextBlocks[i,j].Foreground = Brushes.Gray;
								dateTextBlocks[i,j].FontWeight = FontWeights.Normal;
							}
							alertRectangles[i,j] = null;
							break;
					}
				
					// Single digits get a leading space to line up with two-digit numbers;
					// int.Parse accepts the leading space when the text is read back.
					if(number < 10)
					{
						dateTextBlocks[i,j].Text = " "+number.ToString();
					}
					else
					{
						dateTextBlocks[i,j].Text = number.ToString();
					}
					dateTextBlocks[i,j].FontSize = CalendarConstants.DateTextFontSize;
					dateTextBlocks[i,j].FontFamily = CalendarConstants.DATE_TEXT_FONT_FAMILY;
					Canvas.SetLeft(dateTextBlocks[i,j], CalendarConstants.DateTextLeftX+(j*CalendarConstants.DateTextWidth));
					Canvas.SetTop(dateTextBlocks[i,j], CalendarConstants.DateTextTopY+(i*CalendarConstants.DateTextHeight));
					calendarCanvas.Children.Add(dateTextBlocks[i,j]);
				}
			}
		
			//date selection highlighter
			selectionRectangle = new Rectangle();
			selectionRectangle.Width = CalendarConstants.DateSelectionRectWidth;
			selectionRectangle.Height = CalendarConstants.DateSelectionRectHeight;
			selectionRectangle.RadiusX = CalendarConstants.DateSelectionRectRounding;
			selectionRectangle.RadiusY = CalendarConstants.DateSelectionRectRounding;
			SolidColorBrush brush1 = new SolidColorBrush();
			brush1.Color = Brushes.Blue.Color;
			// 40% opacity keeps the number underneath visible; it is added after the numbers so it
			// draws over them.
			brush1.Opacity = 0.4;
			selectionRectangle.Fill = brush1;
			selectionRectangle.Stroke = Brushes.Blue;
			selectionRectangle.Visibility = Visibility.Hidden;
			calendarCanvas.Children.Add(selectionRectangle);

			//the highligher that indicates where the mouse is hovering
			preSelectionRectangle = new Rectangle();
			preSelectionRectangle.Width = CalendarConstants.DateSelectionRectWidth;
			preSelectionRectangle.Height = CalendarConstants.DateSelectionRectHeight;
			preSelectionRectangle.RadiusX = CalendarConstants.DateSelectionRectRounding;
			preSelectionRectangle.RadiusY = CalendarConstants.DateSelectionRectRounding;
			SolidColorBrush brush2 = new SolidColorBrush();
			brush2.Color = Brushes.LightBlue.Color;
			brush2.Opacity = 0.4;
			preSelectionRectangle.Fill = brush2;
			preSelectionRectangle.Stroke= Brushes.LightBlue;
			preSelectionRectangle.Visibility = Visibility.Hidden;
			calendarCanvas.Children.Add(preSelectionRectangle);

			//finally, draw the outline rectangle
			calendarCanvas.Children.Add(calendarOutlineRectangle);
		}

		/*
		 * Set the position of the selection rectangle (the highlighter that indicates the selected date) 
		 */
		public void SetSelection(DateTime selectedDate)
		{
			// A date outside the displayed month hides the highlight and leaves selectionX
			// unchanged.
			if(selectedDate.Year != selectedMonth.Year || selectedDate.Month != selectedMonth.Month)
			{
				selectionRectangle.Visibility = Visibility.Hidden;
				return;
			}
			
			for(int i=0; i<NUMBER_OF_WEEKS_IN_MONTH; i++)
			{
				for(int j=0; j<NUMBER_OF_DAYS_IN_WEEK; j++)
				{
					// Only current-month cells are matched, since a previous- or next-month cell
					// can show the same day number.
					if(dateTypes[i,j] == DateType.CurrentMonthDate
						&& int.Parse(dateTextBlocks[i,j].Text) == selectedDate.Day)
					{
						Canvas.SetLeft(selectionRectangle, 
							CalendarConstants.DateTextLeftX+CalendarConstants.SelectionRectLeftXOffset+(j*CalendarConstants.DateTextWidth));
						selectionX = j;
						Canvas.SetTop(selectionRectangle,
							  CalendarConstants.DateTextTopY+(i*CalendarConstants.DateTextHeight)-CalendarConstants.DateTextFontSize+CalendarConstants.SelectionRectTopYOffset);
						selectionRectangle.Visibility = Visibility.Visible;
						return;
					}
				}
			}
		}
		
		/*
		 * Set the position of the today's calendar highlighter
		 */
		public void SetToday()
		{
			// Same search as SetSelection, driven by the clock's date; outside the displayed month
			// the today highlight is hidden.
			if(DateTime.Now.Year != selectedMonth.Year || DateTime.Now.Month != selectedMonth.Month)
			{
				todayRectangle.Visibility = Visibility.Hidden;
				return;
			}
			
			for(int i=0; i<NUMBER_OF_WEEKS_IN_MONTH; i++)
			{
				for(int j=0; j<NUMBER_OF_DAYS_IN_WEEK; j++)
				{
					if(dateTypes[i,j] == DateType.CurrentMonthDate && 
						int.Parse(dateTextBlocks[i,j].Text) == DateTime.Now.Day)
					{
						Canvas.SetLeft(todayRectangle,
							CalendarConstants.DateTextLeftX+CalendarConstants.SelectionRectLeftXOffset+(j*CalendarConstants.DateTextWidth));
						todayX = j;
						Canvas.SetTop(todayRectangle,
							CalendarConstants.DateTextTopY+(i*CalendarConstants.DateTextHeight)-CalendarConstants.DateTextFontSize+CalendarConstants.SelectionRectTopYOffset);
						todayRectangle.Visibility = Visibility.Visible;
						return;
					}
				}
			}
		}

		/*
		 * Expand the calendar, increase height, paint
		 */
		public void Expand()
		{
			// No-op when already expanded, so the owner's heights are not grown twice.
			if(isExpanded)
				return;

			isExpanded = true;
			mainStackPanel.Children.Add(calendarCanvas);
			mainStackPanel.Height = titleCanvas.Height+calendarCanvas.Height;
			this.Height = titleCanvas.Height+calendarCanvas.Height;
			// The owner's calendarStackPanel grows by a fixed constant while the owner itself
			// grows by the canvas height; Collapse takes back both amounts.
			owner.calendarStackPanel.Height += AppointmentConstants.FULL_CALENDAR_HEIGHT;
			owner.Height += calendarCanvas.Height;

			// Repainted because the collapsed-mode arrows change selectedMonth without painting;
			// the highlights must follow the paint.
			this.Paint();
			this.SetSelection(owner.SelectedDate);
			this.SetToday();
			// Runs after isExpanded is set, so the title switches back to month and year.
			this.UpdateTitle();
		}

		/*
		 * Collapse the calendar, decrease height, paint
		 */
		public void Collapse()
		{
			// No-op when already collapsed. The grid is left as it is and repainted on the next
			// Expand.
			if(!isExpanded)
				return;

			isExpanded = false;
			mainStackPanel.Children.Remove(calendarCanvas);
			mainStackPanel.Height = titleCanvas.Height;
			this.Height = titleCanvas.Height;
			owner.calendarStackPanel.Height -=AppointmentConstants.FULL_CALENDAR_HEIGHT;
			owner.Height -= calendarCanvas.Height;
			// Switches the title to the weekday and date view.
			this.UpdateTitle();
		}
		
		/*
		 * Reset the width of all control elements of the calendar
		 */
		public void ChangeWidth(int width)
		{
			// Resizes the frame and moves every positioned element horizontally without
			// repainting; it uses the elements Paint creates, so Paint must have run. Vertical
			// positions are untouched.
			this.Width = width;
			titleCanvas.Width = width;
			calendarCanvas.Width = width;
			calendarBackgroundRectangle.Width = width;
			calendarOutlineRectangle.Width = width;
			titleBackgroundRectangle.Width = width;
			titleOutlineRectangle.Width = width;
			// Updates the shared layout constants first, so every Left computed below uses the new
			// cell widths and offsets.
			CalendarConstants.ChangeWidth(width);

			Canvas.SetLeft(leftArrowTriangle, 10);
			// Keeps the right arrow's tip 10 units from the right edge.
			Canvas.SetLeft(rightArrowTriangle, width-10);
			if(isExpanded)
			{
				Canvas.SetLeft(dateLabel1, (width-CalendarConstants.CALENDAR_WIDTH)/2+40);
				Canvas.SetLeft(dateLabel2, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+100);
				Canvas.SetLeft(dateLabel3, (width-CalendarConstants.CALENDAR_WIDTH)/2+120);
			}
			else
			{
				Canvas.SetLeft(dateLabel1, (width-CalendarConstants.CALENDAR_WIDTH)/2+20);
				Canvas.SetLeft(dateLabel2, (this.Width-CalendarConstants.CALENDAR_WIDTH)/2+100);
				Canvas.SetLeft(dateLabel3, (width-CalendarConstants.CALENDAR_WIDTH)/2+150);
			}

			weekdaysBackgroundRectangle.Width = CalendarConstants.WeekdaysBackgroundRectWidth;
			Canvas.SetLeft(selectionRectangle, CalendarConstants.DateTextLeftX+CalendarConstants.SelectionRectLeftXOffset+(selectionX*CalendarConstants.DateTextWidth));
			Canvas.SetLeft(todayRectangle, CalendarConstants.DateTextLeftX+CalendarConstants.SelectionRectLeftXOffset+(todayX*CalendarConstants.DateTextWidth));
			for(int j = 0; j < NUMBER_OF_DAYS_IN_WEEK; j++)
				Canvas.SetLeft(weekdaysTextBlocks[j], CalendarConstants.WeekdayTextLeftX+(j*CalendarConstants.WeekdayTextWidth));
			for(int i = 0; i < NUMBER_OF_WEEKS_IN_MONTH; i++)
			{
				for(int j = 0; j < NUMBER_OF_DAYS_IN_WEEK; j++)
				{
					Canvas.SetLeft(dateTextBlocks[i, j], CalendarConstants.DateTextLeftX+(j*CalendarConstants.DateTextWidth));
					if(alertRectangles[i,j] != null)
						Canvas.SetLeft(alertRectangles[i,j], CalendarConstants.DateTextLeftX+(j*CalendarConstants.DateTextWidth)+CalendarConstants.DateTextFontSize);
				}
			}
		}
		
		//Canvas event handler
		/*
		 * Calendar event handling for date selection on the calendar (or date jumping)
		 */
		private void calendarCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// In selection mode a double-click confirms the choice with the owner and leaves
			// selection mode; the flag is cleared so the release that follows doesn't also pick a
			// cell.
			if(isInSelectionMode)
			{
				if(e.ClickCount == 2)
				{
					owner.DateSelected();
					isInSelectionMode = false;
					isLeftButtonDown = false;
				}
				else
					isLeftButtonDown = true;

				e.Handled = true;
				return;
			}
			
			// Marks the press handled so it doesn't go on to parent handlers, and arms the release
			// handler.
			e.Handled = true;
			isLeftButtonDown = true;
		}

		private void calendarCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Any release on the grid resets the owner's recovery timer, even one that selects
			// nothing.
			owner.ResetRecoveryTimer();
			e.Handled = true;

			if(!isLeftButtonDown)
				return;
			isLeftButtonDown = false;

			Point mousePosition = e.GetPosition(calendarCanvas);
			// Points left of or above the first cell select nothing.
			if((int)mousePosition.X-CalendarConstants.DateTextLeftX < 0
				|| (int)mousePosition.Y-CalendarConstants.DateTextTopY < 0)
			{
				return;
			}
			
			// The cell comes from the pointer offset by integer division, e.g. 2.5 cell widths
			// right and 1.2 row heights down gives column 2, row 1.
			int indexX = ((int)mousePosition.X-CalendarConstants.DateTextLeftX)/CalendarConstants.DateTextWidth;
			int indexY = ((int)mousePosition.Y-CalendarConstants.DateTextTopY)/CalendarConstants.DateTextHeight;
			// The day must be read here, before the SelectedMonth setter below repaints and
			// replaces dateTextBlocks.
			int day = int.Parse(dateTextBlocks[indexY, indexX].Text);

			// Clicking a neighbour-month day switches the displayed month to that month, so the
			// date built below pairs the new month with the clicked day.
			switch(dateTypes[indexY, indexX])
			{
				case DateType.LastMonthDate:
					SelectedMonth = SelectedMonth.AddMonths(-1);
					break;
				case DateType.NextMonthDate:
					SelectedMonth = SelectedMonth.AddMonths(1);
					break;
			}
			
			// In selection mode the owner is told of the change before its SelectedDate is set.
			if(isInSelectionMode)
			{
				owner.DateSelectChanged(new DateTime(selectedMonth.Year, selectedMonth.Month, day));
			}
			owner.SelectedDate = new DateTime(selectedMonth.Year, selectedMonth.Month, day);
		}

		private void calendarCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			e.Handled = true;

			Point mousePosition = e.GetPosition(calendarCanvas);
			// Outside the grid's seven columns, or above its first row, the hover highlight is
			// hidden and the cached cell reset.
			if((int)mousePosition.X-CalendarConstants.DateTextLeftX < 0
				|| (int)mousePosition.X-CalendarConstants.DateTextLeftX >= CalendarConstants.DateTextWidth*NUMBER_OF_DAYS_IN_WEEK
				|| (int)mousePosition.Y-CalendarConstants.DateTextTopY < 0)
			{
				preSelectionRectangle.Visibility = Visibility.Hidden;
				prevPreSelectionIndexX = -1;
				prevPreSelectionIndexY = -1;
				return;
			}
			
			// The same cell as the click handler picks. The width check above limits the column to
			// 0-6.
			int indexX = ((int)mousePosition.X-CalendarConstants.DateTextLeftX)/CalendarConstants.DateTextWidth;
			int indexY = ((int)mousePosition.Y-CalendarConstants.DateTextTopY)/CalendarConstants.DateTextHeight;
			Console.WriteLine(""+ indexX+" " + indexY);
			// Nothing is redone while the pointer stays in the same cell, so the tooltip isn't
			// reopened on every move.
			if(indexX == prevPreSelectionIndexX && indexY == prevPreSelectionIndexY)
				return;
			prevPreSelectionIndexX = indexX;
			prevPreSelectionIndexY = indexY;
			

			//for dates in last and next months
			DateTime dateMonth = new DateTime(selectedMonth.Year, selectedMonth.Month, 1);
			// Previous- and next-month cells are shifted to their own month so the tooltip asks
			// about the day actually shown.
			switch(dateTypes[indexY, indexX])
			{
				case DateType.LastMonthDate:
					dateMonth = dateMonth.AddMonths(-1);
					break;
				case DateType.NextMonthDate:
					dateMonth = dateMonth.AddMonths(1);
					break;
			}

			//show the tooltip
			int day = int.Parse(dateTextBlocks[indexY, indexX].Text);
			// A null answer from the owner closes the tooltip.
			String tooltip = owner.GetDueDateToolTip(new DateTime(dateMonth.Year, dateMonth.Month, day));
			if(tooltip != null)
			{
				dueDateToolTip.Content = tooltip;
				// Closed and reopened so that each change of cell opens it anew with the new
				// content.
				dueDateToolTip.IsOpen = false;
				dueDateToolTip.IsOpen = true;
			}
			else
			{
				dueDateToolTip.IsOpen = false;
				this.ToolTip = null;
			}

			//set the position of the highlighter
			Canvas.SetLeft(preSelectionRectangle,
				CalendarConstants.DateTextLeftX+CalendarConstants.PreSelectionRectLeftXOffset+(indexX*CalendarConstants.DateTextWidth));
			Canvas.SetTop(preSelectionRectangle,
				CalendarConstants.DateTextTopY+(indexY*CalendarConstants.DateTextHeight)-CalendarConstants.DateTextFontSize+CalendarConstants.PreSelectionRectTopYOffset);
			preSelectionRectangle.Visibility = Visibility.Visible;
		}

		private void calendarCanvas_MouseEnter(object sender, MouseEventArgs e)
		{
			e.Handled = true;
		}

		private void calendarCanvas_MouseLeave(object sender, MouseEventArgs e)
		{
			// Clears the hover state so re-entering the same cell shows its highlight and tooltip
			// again.
			e.Handled = true;
			preSelectionRectangle.Visibility = Visibility.Hidden;
			prevPreSelectionIndexX = -1;
			prevPreSelectionIndexY = -1;
			dueDateToolTip.IsOpen = false;
			this.ToolTip = null;
		}
		
		private void dateLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Shares isLeftButtonDown with the grid handlers.
			e.Handled = true;
			isLeftButtonDown = true;
		}

		private void dateLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			owner.ResetRecoveryTimer();
			e.Handled = true;

			if(!isLeftButtonDown)
				return;
			isLeftButtonDown = false;

			TaskPanel.GetFirstFrameworkElementChildInVisualTreeByName(Application.Current.MainWindow, "TaskPanel");

			// Toggles between expanded and collapsed like Expand and Collapse, but sets the
			// owner's calendarStackPanel to fixed heights of 25 and 150 instead of adding or
			// subtracting FULL_CALENDAR_HEIGHT.
			if(isExpanded)
			{
				isExpanded = false;
				mainStackPanel.Children.Remove(calendarCanvas);
				mainStackPanel.Height = titleCanvas.Height;
				this.Height = titleCanvas.Height;
				owner.calendarStackPanel.Height = 25;
				owner.Height -= calendarCanvas.Height;
			}
			else
			{
				isExpanded = true;
				mainStackPanel.Children.Add(calendarCanvas);
				mainStackPanel.Height = titleCanvas.Height+calendarCanvas.Height;
				this.Height = titleCanvas.Height+calendarCanvas.Height;
				owner.calendarStackPanel.Height = 150;
				owner.Height += calendarCanvas.Height;
				this.Paint();
				this.SetSelection(owner.SelectedDate);
				this.SetToday();
			}
			// Runs in both branches and replaces the hover tint from dateLabel_MouseEnter with the
			// normal title colours.
			this.UpdateTitle();
		}

		private void dateLabel_MouseEnter(object sender, MouseEventArgs e)
		{
			dateLabel1.Foreground = Brushes.Blue;
			dateLabel2.Foreground = Brushes.Blue;
			dateLabel3.Foreground = Brushes.Blue;
		}

		private void dateLabel_MouseLeave(object sender, MouseEventArgs e)
		{
			// Reapplies the normal colours, including the today tint in collapsed mode.
			this.UpdateTitle();
		}

		private void leftArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			owner.ResetRecoveryTimer();
			e.Handled = true;
			
			// Expanded steps the displayed month back one and repaints with both highlights,
			// setting the field directly rather than through the setter. Collapsed steps the
			// owner's selected date back a day without repainting.
			if(isExpanded)
			{
				selectedMonth = SelectedMonth.AddMonths(-1);
				this.Paint();
				this.SetSelection(owner.SelectedDate);
				this.SetToday();
			}
			else
			{
				if(isInSelectionMode)
				{
					// The selection-mode notice goes out before owner.SelectedDate is stepped, as
					// for a click on the grid.
					owner.DateSelectChanged(owner.SelectedDate.AddDays(-1));
					owner.SelectedDate = owner.SelectedDate.AddDays(-1);
					// selectedMonth takes the full date; the grid only uses its year and month,
					// and Expand repaints it.
					selectedMonth = new DateTime(owner.SelectedDate.Year, owner.SelectedDate.Month, owner.SelectedDate.Day);
				}
				else
				{
					owner.SelectedDate = owner.SelectedDate.AddDays(-1);
					selectedMonth = new DateTime(owner.SelectedDate.Year, owner.SelectedDate.Month, owner.SelectedDate.Day);
				}
			}
			this.UpdateTitle();
		}

		private void leftArrow_MouseEnter(object sender, MouseEventArgs e)
		{
			e.Handled = true;
			// Hover colour is blue at 0.9 opacity; MouseLeave restores the resting colour set in
			// InitializeTitle.
			SolidColorBrush brush = new SolidColorBrush();
			brush.Color = Brushes.Blue.Color;
			brush.Opacity = 0.9;
			leftArrowTriangle.Fill = brush;
			leftArrowTriangle.Stroke = brush;
		}

		private void leftArrow_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = true;
			SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(100, 37, 137, 217));
			leftArrowTriangle.Fill = brush;
			leftArrowTriangle.Stroke = brush;
		}

		private void rightArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			owner.ResetRecoveryTimer();
			e.Handled = true;
			
			// Mirror of the left arrow: one month forward when expanded, one day forward when
			// collapsed.
			if(isExpanded)
			{
				selectedMonth = SelectedMonth.AddMonths(1);
				this.Paint();
				this.SetSelection(owner.SelectedDate);
				this.SetToday();
			}
			else
			{
				if(isInSelectionMode)
				{
					// As with the left arrow, the owner hears of the change before its
					// SelectedDate moves.
					owner.DateSelectChanged(owner.SelectedDate.AddDays(1));
					owner.SelectedDate = owner.SelectedDate.AddDays(1);
					selectedMonth = new DateTime(owner.SelectedDate.Year, owner.SelectedDate.Month, owner.SelectedDate.Day);
				}
				else
				{
					owner.SelectedDate = owner.SelectedDate.AddDays(1);
					selectedMonth = new DateTime(owner.SelectedDate.Year, owner.SelectedDate.Month, owner.SelectedDate.Day);
				}
			}
			this.UpdateTitle();
		}
		
		private void rightArrow_MouseEnter(object sender, MouseEventArgs e)
		{
			e.Handled = true;
			SolidColorBrush brush = new SolidColorBrush();
			brush.Color = Brushes.Blue.Color;
			brush.Opacity = 0.9;
			rightArrowTriangle.Fill = brush;
			rightArrowTriangle.Stroke = brush;
		}

		private void rightArrow_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = true;
			SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(100, 37, 137, 217));
			rightArrowTriangle.Fill = brush;
			rightArrowTriangle.Stroke = brush;
		}
	}
}
