// Stand-ins for the maker's WPF dial pad controls (PELMEDEX.Windows.Controls, PELMEDEX.Windows.Input),
// which can't be had: written in code, no XAML. They compile here; WPF runs on Windows only.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;

namespace PELMEDEX.Windows.Input
{
    /// <summary>A command from delegates; CanExecuteChanged follows CommandManager.RequerySuggested.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}

namespace PELMEDEX.Windows.Controls
{
    public enum ConnectedState
    {
        NoConnection,
        Connected,
    }

    /// <summary>
    /// What the dial pad binds to. The keys run DigitCommand with the key's text; the dial, clear
    /// and options commands belong to dial options, which show only when HasDialOptions is set.
    /// </summary>
    public class DialPadViewModel
    {
        public DialPadViewModel(ICommand digitCommand, ICommand dialCommand, ICommand clearCommand, ICommand optionsCommand)
        {
            DigitCommand = digitCommand;
        }

        public ICommand DigitCommand { get; private set; }

        public bool HasDialOptions { get; set; }
    }

    /// <summary>Twelve keys in four rows, each bound to the view model's DigitCommand with its text.</summary>
    public class DialPad : UserControl
    {
        private static readonly string[] KEYS = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "0", "#" };
        private readonly Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
        private string _pressed;

        public DialPad()
        {
            var grid = new UniformGrid { Rows = 4, Columns = 3 };
            foreach (var key in KEYS)
            {
                var button = new Button { Content = key, CommandParameter = key, Margin = new Thickness(2) };
                button.SetBinding(Button.CommandProperty, new Binding("DigitCommand"));
                _buttons[key] = button;
                grid.Children.Add(button);
            }
            Content = grid;
        }

        /// <summary>Remembers the dial pad key that matches the keyboard key.</summary>
        public void HandleKeyDown(Keys key, bool shift)
        {
            _pressed = KeyText(key, shift);
        }

        /// <summary>Presses the remembered key when its keyboard key is released.</summary>
        public void HandleKeyUp(Keys key, bool shift)
        {
            var text = KeyText(key, shift);
            if (text == null || text != _pressed) return;
            _pressed = null;
            var command = _buttons[text].Command;
            if (command != null && command.CanExecute(text))
                command.Execute(text);
        }

        private static string KeyText(Keys key, bool shift)
        {
            if (shift && key == Keys.D8) return "*";
            if (shift && key == Keys.D3) return "#";
            if (key >= Keys.D0 && key <= Keys.D9) return ((int)(key - Keys.D0)).ToString();
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9) return ((int)(key - Keys.NumPad0)).ToString();
            if (key == Keys.Multiply) return "*";
            return null;
        }
    }

    /// <summary>Shows the number, the call's duration and whether it is connected.</summary>
    public class TelephonyDisplay : UserControl
    {
        private readonly TextBlock _destination = new TextBlock { FontSize = 16 };
        private readonly TextBlock _duration = new TextBlock();
        private readonly TextBlock _state = new TextBlock();
        private ConnectedState _connectedState;

        public TelephonyDisplay()
        {
            var panel = new StackPanel();
            panel.Children.Add(_destination);
            panel.Children.Add(_duration);
            panel.Children.Add(_state);
            Content = panel;
            ConnectedState = ConnectedState.NoConnection;
        }

        public string Destination
        {
            get { return _destination.Text; }
            set { _destination.Text = value; }
        }

        public string Duration
        {
            get { return _duration.Text; }
            set { _duration.Text = value; }
        }

        public ConnectedState ConnectedState
        {
            get { return _connectedState; }
            set
            {
                _connectedState = value;
                _state.Text = value == ConnectedState.Connected ? "Connected" : string.Empty;
            }
        }
    }
}
