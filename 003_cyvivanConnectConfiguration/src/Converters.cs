using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.Configuration
{
    /// <summary>
    /// Property-grid converter for whole numbers: the text is trimmed and must be an integer,
    /// otherwise the grid shows the error and keeps the old value.
    /// </summary>
    public class IntConverter : Int32Converter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                int number;
                if (!int.TryParse(text.Trim(), NumberStyles.Integer, culture ?? CultureInfo.CurrentCulture, out number))
                    throw new FormatException(String.Format("'{0}' ist keine ganze Zahl.", text));
                return number;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Property-grid converter for mail addresses: one or more addresses separated by ';' or ','
    /// (as the mail sender splits them); empty text stands for no address.
    /// </summary>
    public class MailConverter : StringConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                var addresses = text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                foreach (var address in addresses)
                {
                    try
                    {
                        new MailAddress(address);
                    }
                    catch (FormatException)
                    {
                        throw new FormatException(String.Format("'{0}' ist keine gültige E-Mail-Adresse.", address));
                    }
                }
                return addresses.Count == 0 ? null : String.Join(";", addresses);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Property-grid converter for regular expressions: a pattern that does not parse is refused.
    /// </summary>
    public class RegexConverter : StringConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text && !String.IsNullOrEmpty(text))
            {
                try
                {
                    new Regex(text);
                }
                catch (ArgumentException e)
                {
                    throw new FormatException(String.Format("'{0}' ist kein gültiger regulärer Ausdruck: {1}", text, e.Message));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
