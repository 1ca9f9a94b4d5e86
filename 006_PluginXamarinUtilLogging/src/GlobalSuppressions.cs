using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage (
	"Design",
	"CA1029:Applications should be responsive",
	Justification = "Platform neutral")]

[assembly: SuppressMessage (
	"Style",
	"IDE0060:Remove unused parameter",
	Scope = "namespaceanddescendants",
	Target = "Microsoft.Maui.ApplicationModel",
	Justification = "Placeholder.")]
