using System;
using System.Reflection;
using System.Windows.Forms;

// Forms made on several threads at once can crash Mono's libgdiplus: the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace com.elvanex.tests
{
	/// <summary>
	/// Test helper: reaches a form's or panel's private controls by field name and clicks them as the user does.
	/// </summary>
	public static class Ui
	{
		public static T Field<T>(object owner, string name)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return (T)f.GetValue(owner);
			}
			throw new ArgumentException(name);
		}

		public static void Click(object owner, string buttonField)
		{
			Button b = Field<Button>(owner, buttonField);
			typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(b, new object[] {EventArgs.Empty});
		}
	}
}
