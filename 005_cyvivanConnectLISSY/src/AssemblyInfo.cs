using System;
using System.Reflection;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen that
// einer Assembly zugeordnet sind.

// Durch Festlegen von ComVisible auf FALSE werden die Typen in dieser Assembly
// für COM-Komponenten unsichtbar.  Wenn Sie auf einen Typ in dieser Assembly von
// COM aus zugreifen müssen, legen Sie das ComVisible-Attribut für diesen Typ auf "True" fest.
[assembly: ComVisible(false)]

// Die folgende GUID bestimmt die ID der Typlibrary, wenn dieses Projekt für COM verfügbar gemacht wird.
[assembly: Guid("ebf871cd-18a6-45f6-bb4d-b235b35087ef")] 
