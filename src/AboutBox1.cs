/*
 * Fills the about dialog from attributes of the running assembly once the designer has built its
 * labels, and closes the dialog when OK is clicked.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace SWR_Power_Meter
{
    partial class AboutBox1 : Form
    {
        public AboutBox1()
        {
            // Creates the labels and the text box, so it has to run before any of their texts are
            // set below.
            InitializeComponent();

            // Everything shown comes from the assembly's attributes, set in the project file.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
            this.Text = "About " + product;
            this.labelProductName.Text = product;
            this.labelVersion.Text = "Version " + assembly.GetName().Version.ToString();
            this.labelCopyright.Text = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute))).Copyright;
            this.labelCompanyName.Text = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute))).Company;
            this.textBoxDescription.Text = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute))).Description;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
