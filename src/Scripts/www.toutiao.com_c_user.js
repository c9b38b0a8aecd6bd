// Toutiao user page, read by the Watch button: the value of this script is the channel it watches,
// from the page's meta tags, the id in its address and the counts that the page shows.
(() => {
    const meta = key => document.querySelector(`meta[property="${key}"], meta[name="${key}"]`)?.content || '';
    const count = pattern => {
        const match = (meta('description') + '\n' + document.body.innerText).match(pattern);
        const units = { K: 1e3, M: 1e6, B: 1e9, '万': 1e4, '亿': 1e8 };
        return match ? Math.round(parseFloat(match[1].replace(/,/g, '')) * (units[match[2].toUpperCase()] || 1)) : 0;
    };
    return {
        title: document.title.split(/[-_]/)[0],
        avatar: meta('og:image'),
        userId: location.pathname.split('/').filter(Boolean).pop(),
        follower: count(/粉丝\s*([\d.]+)\s*([万亿]?)/),
        videoCount: 0,
        articleCount: 0,
        description: meta('og:description') || meta('description')
    };
})()
