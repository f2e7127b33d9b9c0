using System.Web.UI;

[assembly: WebResource("IXTEREN.Navigation.Scripts.jd-combined.js", "text/javascript")]
[assembly: WebResource("IXTEREN.Navigation.Scripts.FocuUpdPnl.js", "text/javascript")]
[assembly: WebResource("IXTEREN.Navigation.Scripts.JDSession.js", "text/javascript")]
[assembly: WebResource("IXTEREN.Navigation.Styles.jd-combined.css", "text/css")]
