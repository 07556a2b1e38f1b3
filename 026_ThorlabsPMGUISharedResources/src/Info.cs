/*
 * Bindable description of one displayed value. Name, Value, Unit, IsSelected and IsVisible raise
 * change notifications. Source ID, key, binding text, base unit, property and object types, range,
 * previous selection and colors are plain properties. The constructor sets a dark gray background
 * with light text and starts the item visible.
 */
using Prism.Mvvm;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.SharedResources {
    public class Info : BindableBase {
        #region Public Constructors

        public Info() {
            // ColorConverter returns an object, hence the cast to Color before building each
            // brush.
            BackColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#626262"));
            InfoColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F2F2F2"));
            IsVisible = true;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Backing fields for the notifying properties; the strings start as null until first
        /// assigned.
        /// </summary>
        private string name, localValue, unit;
        private bool isSelected, isVisible;

        #endregion

        #region Public Properties

        public string SourceID { get; set; }
        public string KeyName { get; set; }
        public string Name {
            get { return name; }
            set {
                if (name != value) {
                    name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }
        public string Binding { get; set; }
        public string BaseUnit { get; set; }
        public Type PropertyType { get; set; }
        public Type ObjectType { get; set; }
        public SolidColorBrush InfoColor { get; set; }
        public SolidColorBrush BackColor { get; set; }

        public string Value {
            get { return localValue; }
            set {
                if (localValue != value) {
                    localValue = value;
                    RaisePropertyChanged("Value");
                }
            }
        }
        public string Unit {
            get { return unit; }
            set {
                if (unit != value) {
                    unit = value;
                    RaisePropertyChanged("Unit");
                }
            }
        }
        /// <summary>
        /// Not updated by IsSelected or anything else here, so callers must keep it in step
        /// themselves.
        /// </summary>
        public bool PreviousIsSelected { get; set; }
        /// <summary>
        /// Like the other notifying setters, assigning the value already stored raises no
        /// notification.
        /// </summary>
        public bool IsSelected {
            get { return isSelected; }
            set {
                if (isSelected != value) {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
        public string Range { get; set; }

        /// <summary>
        /// Used to know if the item is displayed on the Screen or not.
        /// </summary>
        public bool IsVisible {
            get { return isVisible; }
            set {
                if (isVisible != value) {
                    isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }

            }
        }

        #endregion
    }
}
