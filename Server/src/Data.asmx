<%@ WebService Language="C#" CodeBehind="Data.cs" Class="Server.Data" %>
