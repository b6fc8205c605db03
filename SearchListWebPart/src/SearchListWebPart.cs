/*
 * Writes a script that turns the page's search box into a suggestion dropdown fed by ServiceURL,
 * and writes nothing while that URL is empty. The loop at the end takes the first form and the
 * first INPUT whose name contains "InputKeywords", then 100 ms later calls qa. qa builds a table
 * under the box, wires key, blur and resize handlers and starts the polling function ea. ea posts
 * the current text with cmdtype=l, and V fills and shows the table, caching results per query in
 * ka. All functions share the globals declared together at the top of the script.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;


namespace SearchListWebPart
{
    [Guid("31e3337a-c3c3-46e4-826c-9c6df5e8e08d")]
    public class SearchListWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private string srvurl = "";

        [Personalizable(),
        WebBrowsable(true),
        WebDisplayName("SearchListWebPart"),
        WebDescription("To Get the search list from the backend Database."),
        SPWebCategoryName("Customize Setting")]
        public string ServiceURL
        {
            get { return srvurl; }
            set { srvurl = value; }
        }

        public SearchListWebPart()
        {
            this.ExportMode = WebPartExportMode.All;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (srvurl == "") return;
            string strRender = "";
            strRender += "<script >";
            strRender += "var serverurl=\"" + EncodeJsString(srvurl) + "\";";
            // Attaches handler c for event b on a through addEventListener or attachEvent.
            // Otherwise it chains the old on-property so both handlers run, returning whichever
            // result is defined, or both combined with &&.
            strRender += "function I(a,b,c){var e=\"on\"+b;if(a.addEventListener){a.addEventListener(b,c,false);}else if(a.attachEvent){a.attachEvent(e,c)}else{var f=a[e];a[e]=function(){var d=f.apply(this,arguments),g=c.apply(this,arguments);return d==undefined?g:(g==undefined?d:g&&d)}}};";
            strRender += "var k=window,t=document,G,ha,N,B,p,ca,Y=\"\",L=null,x=null,v=null,H=-1,P,h,r,u,z=null,q=null,o,E,ka={},l=null,U,da,F=0,K=0,S=0,y=null,Q,J=false,X=false,$,R;{var xa=navigator.userAgent.toLowerCase();$=xa.indexOf(\"opera\")!=-1;R=xa.indexOf(\"msie\")!=-1&&!$}var O=null,ya=new RegExp(\"^[\\s\\u1100-\\u11FF\\u3040-\\u30FF\\u3130-\\u318F\\u31F0-\\u31FF\\u3400-\\u4DBF\\u4E00-\\u9FFF\\uAC00-\\uD7A3\\uF900-\\uFAFF\\uFF65-\\uFFDC]+$\"),i=\"ms-ac-\";";
            strRender += "function Ca(a,b,c,e,f,d,g,j,m){G=f||\"en\";qa(a,b,e,m,null)}";
            // With the arguments passed below, ha is false and O is "Close". N is true only when
            // pa gets no request object, and then queries travel through a hidden iframe and the
            // qu cookie instead of Ma. Q, true for zh-CN, zh-TW, ja or ko in G, adds a 10 ms Ka
            // poll.
            strRender += "function qa(a,b,c,e,f){P=a;h=b;c=c||\"search\";ha=e;O=f;N=pa()==null&&!ha;Q=/^(zh-(CN|TW)|ja|ko)$/.test(G);da=\"/complete/\"+c;U=da+\"?hl=\"+ma(G)+\"&client=suggest\";if(N)fa(\"\");P.onsubmit=na;h.autocomplete=\"off\";I(h,\"blur\",Fa);I(h,\"beforedeactivate\",Ga);if(h.addEventListener){h.onkeypress=ua;h.onkeyup=va}else{I(h,R?\"keydown\":\"keypress\",ua);I(h,\"keyup\",va)}p=(ca=(B=h.value));r=s(\"table\");r.id=\"completeTable\";r.cellSpacing=(r.cellPadding=\"0\");u=r.style;w(r,i+\"m\");A();n(t.body,r);if(R){z=s(\"iframe\");q=z.style;z.id=\"completeIFrame\";q.zIndex=\"1\";q.position=\"absolute\";q.display=\"block\";q.borderWidth=0;n(t.body,z)}T();ja(\"\",[],[]);Ba();if(N){var d=s(\"div\"),g=d.style;M(g,false);g.position=\"absolute\";g.left=\"0\";g.top=\"-10000\";g.width=(g.height=\"0\");var j=s(\"iframe\");j.name=(j.id=\"completionFrame\");j.src=U;n(d,j);n(t.body,d)}I(k,\"resize\",T);I(k,\"pageshow\",Ja);if(Q)k.setInterval(Ka,10);o=la(\"aq\");E=la(\"oq\");ea()}";
            strRender += "function Ja(a){if(a.persisted)o.value=(E.value=\"\")}";
            strRender += "function Ba(){var a=t.body.dir==\"rtl\",b=a?\"right\":\"left\",c=a?\"left\":\"right\",e=t.getElementsByTagName(\"head\")[0],f=s(\"style\"),d=null,g=null,j=false;if(t.styleSheets){n(e,f);j=true;d=f.sheet?f.sheet:f.styleSheet}if(!d){g=t.createTextNode(\"\");n(f,g)}var m=function(D,C){var ia=D+\" { \"+C+\" }\";if(d){if(d.insertRule){d.insertRule(ia,d.cssRules.length)}else if(d.addRule){d.addRule(D,C)}}else{g.data+=ia+\"\\n\"}};m(\".\"+i+\"m\",\"font-size:13px;font-family:arial,sans-serif;cursor:default;line-height:17px;border:1px solid black;z-index:99;position:absolute;background-color:white;margin:0;\");m(\".\"+i+\"a\",\"background-color:white;\");m(\".\"+i+\"b\",\"background-color:#3366cc;color:white;\");m(\".\"+i+\"c\",\"white-space:nowrap;overflow:hidden;text-align:\"+b+\";padding-\"+b+\":3px;\"+($?\"padding-bottom:1px;\":\"\"));m(\".\"+i+\"d\",\"white-space:nowrap;overflow:hidden;font-size:10px;text-align:\"+c+\";color:green;padding-\"+b+\":3px;padding-\"+c+\":3px;\");m(\".\"+i+\"b td\",\"color:white;\");m(\".\"+i+\"e td\",\"padding:0 3px 2px;text-align:\"+c+\";font-size:10px;line-height:15px;\");m(\".\"+i+\"e td\",\"color:blue;text-decoration:underline;cursor:pointer;\");if(!j)n(e,f)}";
            strRender += "function T(){if(r){u.left=oa(h,\"offsetLeft\")+\"px\";u.top=oa(h,\"offsetTop\")+h.offsetHeight-1+\"px\";u.width=h.offsetWidth+\"px\";if(z){q.left=u.left;q.top=u.top;q.width=u.width;q.height=r.offsetHeight+\"px\"}}}";
            strRender += "function s(a){return t.createElement(a)}";
            strRender += "function n(a,b){a.appendChild(b)}";
            strRender += "function M(a,b){a.visibility=b?\"visible\":\"hidden\"}";
            strRender += "function la(a){var b=s(\"input\");b.type=\"hidden\";b.name=a;b.value=\"\";b.disabled=true;n(P,b);return b}";
            strRender += "function Fa(a){if(!J)A();J=false}";
            strRender += "function Ga(a){if(J){k.event.cancelBubble=true;k.event.returnValue=false}J=false}";
            // Escape hides a visible list and cancels the key, and non-arrow keys pass through.
            // For arrows, S counts repeated keydowns and ba runs on the 1st, 4th, 7th and so on,
            // so a held arrow moves the highlight every third repeat.
            strRender += "function ua(a){var b=a.keyCode;if(b==27&&u.visibility==\"visible\"){A();a.cancelBubble=true;a.returnValue=false;return false}if(!aa(b))return true;S++;if(S%3==1)ba(b);return false}";
            strRender += "function va(a){var b=a.keyCode;if(!(Q&&aa(b))&&S==0)ba(b);S=0;return false}";
            // Key 39 is Right Arrow: it adopts the box text as the query without copying it to oq.
            // When the shown list Y no longer matches the text, a 500 ms timer hides it. An
            // emptied box restarts ea if polling had stopped.
            strRender += "function ba(a){if(Q&&aa(a))Aa();if(h.value!=B||a==39){p=h.value;if(a!=39)E.value=p}if(ra(a)){wa(H+1)}else if(sa(a)){wa(H-1)}T();if(Y!=p&&!y)y=k.setTimeout(A,500);B=h.value;if(B==\"\"&&!L)ea()}";
            strRender += "function sa(a){return a==38||a==63232}";
            strRender += "function ra(a){return a==40||a==63233}";
            strRender += "function aa(a){return sa(a)||ra(a)}";
            strRender += "function Ha(){h.blur();o.value=\"t\";W(this.completeString);if(na())P.submit()}";
            // X is set by ga whenever the list is shown and blocks mouseover highlighting until Ia
            // sees the pointer move, so a row that appears under a still pointer is not selected.
            strRender += "function ta(){if(X)return;if(v)w(v,i+\"a\");w(this,i+\"b\");v=this;for(var a=0;a<x.length;a++){if(x[a]==v){H=a;break}}}";
            strRender += "function Ia(){if(X){X=false;ta.call(this)}}";
            // Moves the highlight only when the list shows results for the current text and
            // polling is active; b leaves out the Close row. Example with three suggestions plus
            // Close: b is 3. Down from row 2 gives 3, which restores the typed text with H at -1.
            // Up from -1 gives -2, which wraps to row 2.
            strRender += "function wa(a){if(p!=Y||!L)return;o.value=\"t\";if(!x||x.length<=0)return;ga();var b=x.length;if(O)b-=1;if(v)w(v,i+\"a\");if(a==b||a==-1){H=-1;W(p);Z();return}else if(a>b){a=0}else if(a<-1){a=b-1}H=a;v=x.item(a);w(v,i+\"b\");W(v.completeString)}";
            strRender += "function A(){if(y){k.clearTimeout(y);y=null}M(u,false);if(z)M(q,false)}";
            strRender += "function ga(){M(u,true);if(z)M(q,true);T();X=true}";
            // c[0] is a record width, and the first two fields of each record become suggestion
            // and annotation. For [2,"a","x","b","y"], g is 2, giving ["a","b"] and ["x","y"].
            strRender += "function za(a,b,c){if(c.length==0||c[0]<2)return;var e=[],f=[],d=c[0],g=Math.floor((c.length-1)/d);for(var j=0;j<g;j++){e.push(c[j*d+1]);f.push(c[j*d+2])}V(a,b,e,f)}";
            // Every response lowers the pending count F and is cached by query, but only results
            // for the current text p are drawn.
            strRender += "function V(a,b,c,e){if(F>0)F--;ja(b,c,e);if(b!=p)return;if(y){k.clearTimeout(y);y=null}Y=b;La(r,c,e);H=-1;x=r.rows;if(x.length>0){ga()}else{A()}}";
            // Puts undefined first and pads a missing annotation list, so ["q",["s"]] leads to
            // V(undefined,"q",["s"],[]).
            strRender += "function Da(a){var b;a.unshift(b);if(a.length>=3){if(a.length<4)a.push([])}V.apply(null,a)}";
            strRender += "function ja(a,b,c){ka[a]=[b,c]}";
            // Submit handler that always returns true. aq and oq are enabled only when the text
            // differs from the original query (aq "t"), when aq is already set, or after three
            // failures or ten pending requests (aq "o").
            strRender += "function na(){if(N)fa(\"\");A();o.disabled=(E.disabled=true);if(E.value!=h.value){o.value=\"t\";o.disabled=false;E.disabled=false}else if(o.value){o.disabled=false}else if(K>=3||F>=10){o.value=\"o\";o.disabled=false}return true}";
            // Requests only when p changed since the last call ca, and sends cached queries
            // straight to V. It stops once K reaches 3 and otherwise reschedules itself with a
            // delay of 100 doubled for each g from 1 to (F-2)/2, plus 50. So F up to 3 gives 150
            // ms, F of 4 gives 250 ms and F of 6 gives 450 ms. The script-tag branch runs only
            // when ha is true.
            strRender += "function ea(){if(K>=3)return false;if(ca!=p){var a=ma(p),b=ka[p];if(b){V(null,p,b[0],b[1])}else{F++;if(ha){var c=s(\"script\");c.setAttribute(\"type\",\"text/javascript\");c.setAttribute(\"charset\",\"utf-8\");c.setAttribute(\"id\",\"jsonpACScriptTag\");c.setAttribute(\"src\",\"http://microsoft.com\");var e=t.getElementById(\"jsonpACScriptTag\"),f=t.getElementsByTagName(\"head\")[0];if(e){f.removeChild(e)}n(f,c)}else if(N){fa(a);k.frames.completionFrame.document.location.reload(true)}else{Ma(a)}}Z()}ca=p;var d=100;for(var g=1;g<=(F-2)/2;++g){d*=2}d+=50;L=k.setTimeout(ea,d);return true}";
            strRender += "function ma(a){if(k.encodeURIComponent)return encodeURIComponent(a);return escape(a)}";
            strRender += "function W(a){h.value=a;B=a}function Z(){h.focus()}function oa(a,b){var c=0;while(a){c+=a[b];a=a.offsetParent}return c}function fa(a){t.cookie=\"qu=\"+a+\"; path=\"+da}";
            strRender += "function w(a,b){a.className=b}";
            // Rebuilds every row, storing each suggestion as completeString for Ha and ta. When O
            // is set, a final row shows it: its mousedown keeps the list open, or sets J so the
            // coming blur is ignored. Clicking its text hides the list, stops polling and sets aq
            // to "x".
            strRender += "function La(a,b,c){while(a.rows.length>0)a.deleteRow(-1);for(var e=0;e<b.length;++e){var f=a.insertRow(-1);f.onmousedown=Ha;f.onmouseover=ta;f.onmousemove=Ia;f.completeString=b[e];w(f,i+\"a\");var d=s(\"td\");d.innerHTML=b[e];w(d,i+\"c\");if(R&&ya.test(b[e]))d.style.paddingTop=\"2px\";n(f,d);var g=s(\"td\");g.innerHTML=c[e];w(g,i+\"d\");n(f,g)}if(O&&b.length>0){var j=a.insertRow(-1);j.onmousedown=function(C){if(C&&C.stopPropagation){C.stopPropagation();ga();h.focus()}else{J=true}return false};var m=s(\"td\");m.colSpan=2;w(j,i+\"e\");var D=s(\"span\");n(j,m);n(m,D);D.innerHTML=O;D.onclick=function(){A();k.clearTimeout(L);L=null;o.value=\"x\"}}}";
            strRender += "function pa(){var a=null;try{a=new ActiveXObject(\"Msxml2.XMLHTTP\")}catch(b){try{a=new ActiveXObject(\"Microsoft.XMLHTTP\")}catch(c){a=null}}if(!a&&typeof XMLHttpRequest!=\"undefined\")a=new XMLHttpRequest();return a}";
            strRender += "function Ea(){}";
            strRender += "function Ka(){var a=h.value;if(a!=B)ba(0);B=a}";
            strRender += "function Aa(){J=true;h.blur();k.setTimeout(Z,10)}";
            // Aborts any unfinished request and detaches its handler before posting the
            // URI-encoded text asynchronously. A 403 sets K to 1000, which stops ea; 302 and 5xx
            // add one. A 200 body is run with eval and then, with no break, also resets K to 0.
            strRender += "function Ma(a){if(l&&l.readyState!=0&&l.readyState!=4){l.abort()}if(l)l.onreadystatechange=Ea;l=pa();if(l){ l.open(\"POST\",serverurl +\"?cmdtype=l\",true);l.onreadystatechange=function(){if(l.readyState==4&&l.responseText){switch(l.status){case 403:K=1000;break;case 302:case 500:case 502:case 503:K++;break;case 200:var b=l.responseText;eval(b);default:K=0}}};l.send(a)}}";
            strRender += "var strValue = \"\";";
            strRender += "var strFormName=\"\";";
            strRender += "var cmd=\"qa(\";";
            strRender += "for(idx=0;idx<document.all.tags(\"FORM\").length;idx++)";
            strRender += "{";
            strRender += "     strvalue = document.all.tags(\"FORM\")[idx].attributes[\"name\"].value;";
            strRender += "     strFormName = strvalue;";
            strRender += "     cmd = cmd + \"document.\" + strvalue + \",\";";
            strRender += "     document.all.tags(\"FORM\")[idx].setAttribute(\"autocomplete\",\"off\");";
            strRender += "	 break;";
            strRender += "}";
            strRender += "for(idx=0;idx<document.all.tags(\"INPUT\").length;idx++)";
            strRender += "{";
            strRender += "     strvalue = document.all.tags(\"INPUT\")[idx].attributes[\"name\"].value;";
            strRender += "	 if(strvalue.indexOf(\"InputKeywords\")!=-1)";
            strRender += "	 {";
            strRender += "     	cmd = cmd + \"document.\" + strFormName + \".\" + strvalue + \",\";";
            strRender += "        document.all.tags(\"INPUT\")[idx].setAttribute(\"autocomplete\",\"off\"); ";
            strRender += "        break;";
            strRender += "     }";
            strRender += "}";
            // If no input matched, the call lacks the input argument, so the remaining values
            // shift one place left.
            strRender += "cmd = cmd + '\"search\",false,\"Close\")';";
            strRender += "cmd = \"window.setTimeout('\" + cmd + \"',100)\";";
            strRender += "eval(cmd);";
            strRender += "</script>";
            writer.Write(strRender);
        }

        /// <summary>
        /// Escapes the same way as the copy in SaveResultWebPart, but is internal, so other code in
        /// the assembly can call it.
        /// </summary>
        internal static string EncodeJsString(string value)
        {
            if (value == null) return "";
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 0x20 || c == '"' || c == '\'' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
