<%@ Control Language="C#" Inherits="Welririx.Resources.CodeDefBlank" %>
