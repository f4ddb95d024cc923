<%@ WebService Language="C#" Class="ExchangeServer.WebUdveksling, ExchangeServer" %>
