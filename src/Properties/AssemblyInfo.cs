using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Geral Informações sobre um assembly são controlados através do seguinte
// conjunto de atributos. Alterar estes valores de atributo para modificar as informações
// associada com um assembly.
[assembly: AssemblyTitle("FiscalLibrary")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Microsoft")]
[assembly: AssemblyProduct("FiscalLibrary")]
[assembly: AssemblyCopyright("Copyright © Microsoft 2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Definir ComVisible para false torna os tipos deste assembly invisíveis 
// para componentes COM.  Caso seja necessário acessar um tipo neste assembly de 
// COM, defina o atributo ComVisible como true nesse tipo.
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
