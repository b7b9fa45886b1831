/*
 * Edits an image-file setting of a component in the property window, together with optional
 * transparency, width and height values held as child FloatProperty editors. InitializeFrom copies
 * the path and each child's value out of the component, AddUIControls builds a read-only path box
 * with a Browse button followed by the children's rows, and ApplyTo writes everything back.
 * Browsing copies a chosen file into the gauge directory when it lives elsewhere and stores only
 * its file name, which calls the change delegate and raises PropertyChanged so the bound text box
 * refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using System.Windows;

namespace WelriRa.Property
{
    public class ImageProperty : Property, INotifyPropertyChanged
    {
        /// <summary>
        /// Folder that picked images are copied into; OnClickBrowse compares it, ignoring case,
        /// with the chosen file's folder.
        /// </summary>
        String gaugeDir;
        /// <summary>
        /// Value shown in the path box and written by ApplyTo to the component's PropertyName, then
        /// replaced by whatever the component reports back.
        /// </summary>
        String imagePath;
        /// <summary>
        /// Child editors; each stays null when its property name argument was null, and the null
        /// checks below then skip it.
        /// </summary>
        FloatProperty transparencyProperty;
        FloatProperty widthProperty;
        FloatProperty heightProperty;

        /// <summary>
        /// Shortest form: no enable/disable binding and no transparency, width or height editors.
        /// </summary>
        public ImageProperty(String propertyName, String friendlyName, String gaugeDir) :
                this(propertyName, friendlyName, gaugeDir, null, null)
        {}

        /// <summary>
        /// Adds the enable/disable source but still creates no child editors.
        /// </summary>
        public ImageProperty(String propertyName, String friendlyName, String gaugeDir,
            object enableDisableObject, String enableDisablePropertyName) :
            this(propertyName, friendlyName, gaugeDir, enableDisableObject, enableDisablePropertyName, null, null, null, null)
        { }

        public ImageProperty(String propertyName, String friendlyName, String gaugeDir, 
                object enableDisableObject, String enableDisablePropertyName,
                String transparencyPropertyName, String widthPropertyName, String heightPropertyName,
                String dimensionEnableDisablePropertyName) :
            base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.gaugeDir = gaugeDir;
            // Transparency runs from 0 to 1 in steps of 0.1, width and height from 1e-6 to 2000 in
            // steps of 1. All three share enableDisableObject but use
            // dimensionEnableDisablePropertyName, so they can be disabled apart from the path row.
            if (transparencyPropertyName != null)
            {
                transparencyProperty = new FloatProperty(transparencyPropertyName, "Transparency",
                    0f, 1f, 0.1f, enableDisableObject, dimensionEnableDisablePropertyName);
            }
            if (widthPropertyName != null)
            {
                widthProperty = new FloatProperty(widthPropertyName, "Width", 
                    1e-6f, 2000f, 1, enableDisableObject, dimensionEnableDisablePropertyName);
            }
            if (heightPropertyName != null)
            {
                heightProperty = new FloatProperty(heightPropertyName, "Height",
                    1e-6f, 2000f, 1, enableDisableObject, dimensionEnableDisablePropertyName);
            }
        }

        public override void InitializeFrom(Object component)
        {
            // Reads through the dotted PropertyName, so "A.B" reads component.A.B; the cast
            // expects that property to hold a string.
            this.imagePath = (String) GetNestedPropertyValue(component, PropertyName);
            if (transparencyProperty != null)
            {
                transparencyProperty.InitializeFrom(component);
            }
            if (widthProperty != null)
            {
                widthProperty.InitializeFrom(component);
            }
            if (heightProperty != null)
            {
                heightProperty.InitializeFrom(component);
            }
        }

        public override void ApplyTo(Object component)
        {
            SetNestedPropertyValue(component, PropertyName, imagePath);
            imagePath = (String)GetNestedPropertyValue(component, PropertyName);   // get the actual path
            // Raising PropertyChanged lets the TwoWay-bound path box show the value read back from
            // the component.
            OnPropertyChanged("ImagePath");
            if (transparencyProperty != null)
            {
                transparencyProperty.ApplyTo(component);
            }
            if (widthProperty != null)
            {
                widthProperty.ApplyTo(component);
            }
            if (heightProperty != null)
            {
                heightProperty.ApplyTo(component);
            }
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
            // Three columns: a shared-size "label" column so labels line up with other rows in the
            // same scope, a star column for the path box, and an auto column for the Browse
            // button.
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition columnDefinition;

            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            columnDefinition.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(columnDefinition);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(columnDefinition);

            AddLabel(grid, FriendlyName);
            // Bound to this object's ImagePath; read-only, so the path changes only through Browse
            // or ApplyTo.
            TextBox textBox = AddTextBox(grid, "ImagePath", false);
            textBox.IsReadOnly = true;

            //Button for the user to pick the image file
            Button button = new Button();
            grid.Children.Add(button);
            Grid.SetColumn(button, 2);
            button.Click += OnClickBrowse;
            button.VerticalAlignment = VerticalAlignment.Center;
            button.Content = "Browse...";

            if (transparencyProperty != null)
            {
                transparencyProperty.AddUIControls(stackPanel, propertyChangedDelegate);
            }
            if (widthProperty != null)
            {
                widthProperty.AddUIControls(stackPanel, propertyChangedDelegate);
                // The width and height boxes then follow, one way, the enableDisableObject
                // property of the same name, so their text tracks that object instead of only the
                // value loaded in InitializeFrom.
                this.widthProperty.BindValueFrom(this.enableDisableObject, this.widthProperty.PropertyName);
            }
            if (heightProperty != null)
            {
                heightProperty.AddUIControls(stackPanel, propertyChangedDelegate);
                this.heightProperty.BindValueFrom(this.enableDisableObject, this.heightProperty.PropertyName);
            }
        }

        public void OnClickBrowse(object target, RoutedEventArgs e)
        {
            //define an OpenFileDialog that excepts only image files
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "Select Image File";
            // The image filter is preselected; the second entry lets any file be picked, so other
            // file types are not refused here.
            dialog.Filter = "All Image Files (*.bmp;*.jpg;*.png;*.gif)|*.bmp;*.jpg;*.png;*.gif|All Files (*.*)|*.*";

            //If the picked file comes from a directory other that the gauge directory
            //copy it in there so that it becomes part of the redist
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo source = new FileInfo(dialog.FileName);
                // dest starts as the same name inside gaugeDir; if the file already lives there,
                // no copy is made and dest names the file itself.
                FileInfo dest = new FileInfo(Path.Combine(gaugeDir, source.Name));
                // A plain string match of gaugeDir against the file's full directory path,
                // ignoring only case.
                if (!gaugeDir.Equals(source.Directory.FullName, StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        String baseDestName = null;
                        int nameCounter = 0;
                        // Finds a free name by numbering: with dial.png and dial (1).png already
                        // present, the loop tries dial (1).png, then settles on dial (2).png.
                        while (dest.Exists)
                        {
                            if (baseDestName == null)
                            {
                                // The base name is worked out once; a name with no dot keeps the
                                // whole name and Extension is empty, giving e.g. readme (1).
                                int dotIndex = source.Name.LastIndexOf('.');
                                if (dotIndex != -1)
                                {
                                    baseDestName = source.Name.Substring(0, dotIndex);
                                }
                                else
                                {
                                    baseDestName = source.Name;
                                }
                            }
                            dest = new FileInfo(Path.Combine(gaugeDir, baseDestName + " (" + ++nameCounter + ")" + source.Extension));
                        }
                        // Overwrite is allowed, though the loop has already chosen a name that did
                        // not exist when checked.
                        dest = source.CopyTo(dest.FullName, true);
                        // The copy keeps the source's read-only attribute; clearing it lets the
                        // file in the gauge directory be overwritten or deleted later.
                        if (dest.IsReadOnly)
                        {
                            dest.IsReadOnly = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any copy failure the user sees the message and the image path is left
                        // unchanged.
                        System.Windows.MessageBox.Show("Error copying '" + dialog.FileName + "' to '" + gaugeDir + "':\n" + ex.Message);
                        return;
                    }
                }

                //Finally, set the image path to the file
                try
                {
                    // Setting ImagePath calls the change delegate, which re-applies and redraws;
                    // the width and height delegates are blocked meanwhile so value changes they
                    // see during that pass don't each start another apply, and the finally
                    // unblocks them even if the set throws.
                    if (widthProperty != null)
                    {
                        widthProperty.BlockPropertyChangedDelegate = true;
                    }
                    if (heightProperty != null)
                    {
                        heightProperty.BlockPropertyChangedDelegate = true;
                    }

                    // Only the file name is stored, relative to the gauge directory the file now
                    // sits in.
                    ImagePath = dest.Name;
                }
                catch (Exception ex)
                {
                    // Failures while applying the new path go only to the trace output.
                    Trace.WriteLine("Error updating image: " + ex);
                }
                finally 
                {
                    if (widthProperty != null)
                    {
                        widthProperty.BlockPropertyChangedDelegate = false;
                    }
                    if (heightProperty != null)
                    {
                        heightProperty.BlockPropertyChangedDelegate = false;
                    }
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot leave a null to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Read and written by name through the path box binding. The setter stores the value,
        /// calls the change delegate and raises PropertyChanged, so AddUIControls must have stored
        /// the delegate before the setter runs.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public String ImagePath
        {
            get
            {
                return this.imagePath;
            }

            set
            {
                this.imagePath = value;
                this.propertyChangedDelegate();
                OnPropertyChanged("ImagePath");
            }
        }

        /// <summary>
        /// Current width from the width editor, which exists only when a width property name was
        /// given at construction.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public float ImageWidth
        {
            get
            {
                return this.widthProperty.Value;
            }
        }

        /// <summary>
        /// Current height from the height editor, which exists only when a height property name was
        /// given at construction.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public float ImageHeight
        {
            get
            {
                return this.heightProperty.Value;
            }
        }

    }
}
