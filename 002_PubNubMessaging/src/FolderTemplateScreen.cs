/*
 * Declares a screen type that adds nothing to LS_UIScreen.
 */
using UnityEngine;

[UseUxInspector]
public class FolderTemplateScreen : LS_UIScreen 
{
}
